/*
 * Draws the controls image between the top and bottom of the title-safe area, horizontally
 * centered with its width scaled from the viewport height, and closes when the pad driving it
 * presses B or Back.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DRARAVAN.Drawing.UI;
using DRARAVAN.Input;

namespace DRARAVAN.Games.AvatarSnowballFight.Screens
{
    /// <summary>
    /// The controls image; B or Back returns to the screen it was opened from.
    /// </summary>
    public class ControlsScreen : Screen
    {
        private Texture2D _controlsImage;

        public ControlsScreen(AvatarSnowballFightGame game)
            : base(false, false)
        {
            // Loaded once here, so every draw reuses the same texture.
            _controlsImage = game.Content.Load<Texture2D>("Controls");
        }

        protected override void OnDraw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
            Viewport viewport = device.Viewport;
            Rectangle safeArea = viewport.TitleSafeArea;
            // Authored for 1080 lines and scaled by the viewport height, like the in-game help.
            int width = (int)(_controlsImage.Width * viewport.Height / 1080f);

            spriteBatch.Begin();
            // The height fills the safe area while the width follows the 1080-line scale; a
            // 1920-wide image on a 1280x720 viewport gets width 1280 and left edge 0.
            spriteBatch.Draw(_controlsImage, new Rectangle((viewport.Width - width) / 2, safeArea.Top, width, safeArea.Height), Color.White);
            spriteBatch.End();

            // Called after End, so anything the base screen draws lands over the image.
            base.OnDraw(device, spriteBatch, gameTime);
        }

        protected override void OnPlayerInput(GameController controller, GameTime gameTime)
        {
            if (controller.PressedButtons.B == ButtonState.Pressed || controller.PressedButtons.Back == ButtonState.Pressed)
            {
                Close();
            }

            base.OnPlayerInput(controller, gameTime);
        }
    }
}
