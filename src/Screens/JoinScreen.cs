/*
 * Draws a centred "Joining Game..." notice and a cancel hint, and handles no input itself. It
 * takes its font from the game's static Instance, so that game and its UI font must exist before
 * the first draw, or MeasureString throws.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRARAVAN.Drawing;
using DRARAVAN.Drawing.UI;

namespace DRARAVAN.Games.AvatarSnowballFight.Screens
{
    /// <summary>
    /// Shown while a session is searched for, joined or hosted; the game's own input handler
    /// cancels on B or Back.
    /// </summary>
    public class JoinScreen : Screen
    {
        public JoinScreen()
            : base(false, false)
        {
        }

        protected override void OnDraw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
            SpriteFont font = AvatarSnowballFightGame.Instance._UIFont;
            Viewport viewport = device.Viewport;
            string text = "Joining Game...";
            Vector2 size = font.MeasureString(text);

            spriteBatch.Begin();
            // X centres the measured text; Y puts the text's bottom on the middle line of the
            // view, so a 720-high view with 40-pixel text starts it at y = 320.
            DrawingTools.DrawOutlinedText(spriteBatch, font, text, new Vector2((viewport.Width - size.X) / 2, viewport.Height / 2 - size.Y), Color.White, Color.Black, 2);
            // The hint sits one line above the title-safe bottom, in the same place the high-score
            // screen puts its B Back hint.
            DrawingTools.DrawOutlinedText(spriteBatch, font, "B Cancel", new Vector2(viewport.TitleSafeArea.Left, viewport.TitleSafeArea.Bottom - font.LineSpacing), Color.White, Color.Black, 2);
            spriteBatch.End();

            base.OnDraw(device, spriteBatch, gameTime);
        }
    }
}
