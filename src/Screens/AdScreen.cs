/*
 * Full-screen advert screen. Its image is loaded once by the static constructor and stretched over
 * the title-safe area each frame. Pressing Start quits the game. Pressing Back puts the upsell
 * screen and then the start screen onto the game's menu group. Input is handled before the base
 * screen's own input, and drawing happens before the base screen's drawing.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using DRARAVAN.Input;
using DRARAVAN.Drawing.UI;
using DRARAVAN.Drawing.UI.Controls;
using DRARAVAN.Drawing;
using DRARAVAN.Net;
using DRARAVAN.Net.GamerServices;
using DRARAVAN;
#endregion

namespace DRARAVAN.Games.AvatarSnowballFight.Screens
{
    public class AdScreen : Screen
    {
        public AdScreen()
            : base(true, false)
        {
        }

        /// <summary>
        /// Shared by every AdScreen. The static constructor loads it through the game's content
        /// manager, so the game instance must exist before the type is first used.
        /// </summary>
        static readonly Texture2D _screenImage;

        static AdScreen()
        {
            _screenImage = AvatarSnowballFightGame.Instance.Content.Load<Texture2D>("Advert");
        }

        protected override void OnDraw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
            Viewport viewport = device.Viewport;
            Rectangle titleSafeArea = viewport.TitleSafeArea;

            spriteBatch.Begin();
            // Stretches the advert over the whole title-safe rectangle, whatever the image's own
            // aspect ratio.
            spriteBatch.Draw(_screenImage, titleSafeArea, Color.White);
            spriteBatch.End();

            base.OnDraw(device, spriteBatch, gameTime);
        }

        protected override void OnInput(InputManager inputManager, GameTime gameTime)
        {
            GamePadButtons buttons = inputManager.ButtonsPressed;

            // Start exits the whole game, not just this screen.
            if (buttons.Start == ButtonState.Pressed)
            {
                AvatarSnowballFightGame.Instance.Exit();
            }

            // Order matters here: the upsell screen is pushed before the start screen.
            if (inputManager.ButtonsPressed.Back == ButtonState.Pressed)
            {
                AvatarSnowballFightGame.Instance._menuGroup.PushScreen(AvatarSnowballFightGame.Instance._upSellScreen);
                AvatarSnowballFightGame.Instance._menuGroup.PushScreen(AvatarSnowballFightGame.Instance._startScreen);
            }

            base.OnInput(inputManager, gameTime);
        }
    }
}
