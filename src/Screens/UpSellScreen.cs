using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DRARAVAN.Drawing;
using DRARAVAN.Drawing.UI;
using DRARAVAN.Input;

namespace DRARAVAN.Games.AvatarSnowballFight.Screens
{
    /// <summary>
    /// The trial's purchase offer, shown when the start screen is left: Y opens the marketplace,
    /// Back goes on to the ad screen. In the full version it passes on by itself.
    /// </summary>
    public class UpSellScreen : Screen
    {
        static readonly Texture2D _screenImage = AvatarSnowballFightGame.Instance.Content.Load<Texture2D>("UpSell");

        public UpSellScreen()
            : base(false, false)
        {
        }

        protected override void OnUpdate(TASGame game, GameTime gameTime)
        {
            // Without a trial there is nothing to sell, so the screen passes on at once.
            if (!AvatarSnowballFightGame.Instance._startInTrial && !Guide.IsTrialMode)
            {
                Close();
            }
            base.OnUpdate(game, gameTime);
        }

        protected override void OnDraw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
            SpriteFont font = AvatarSnowballFightGame.Instance._UIFont;
            Rectangle titleSafeArea = device.Viewport.TitleSafeArea;

            spriteBatch.Begin();
            spriteBatch.Draw(_screenImage, titleSafeArea, Color.White);
            DrawingTools.DrawOutlinedText(spriteBatch, font, "Y Unlock Full Game    Back Continue", new Vector2(titleSafeArea.Left, titleSafeArea.Bottom - font.LineSpacing), Color.White, Color.Black, 2);
            spriteBatch.End();

            base.OnDraw(device, spriteBatch, gameTime);
        }

        protected override void OnInput(InputManager inputManager, GameTime gameTime)
        {
            foreach (GameController controller in inputManager.Controllers)
            {
                if (controller.PressedButtons.Y == ButtonState.Pressed)
                {
                    AvatarSnowballFightGame.Instance.ShowMarketPlace(controller.PlayerIndex);
                }
            }

            if (inputManager.ButtonsPressed.Back == ButtonState.Pressed || inputManager.ButtonsPressed.B == ButtonState.Pressed)
            {
                Close();
            }

            base.OnInput(inputManager, gameTime);
        }
    }
}
