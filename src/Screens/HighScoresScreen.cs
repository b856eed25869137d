/*
 * Draws the game's high-score table inside the title-safe area and closes itself on B or Back.
 * OnDraw reads the game's HighScores each frame, so any change to the table shows on the next
 * draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DRARAVAN.Drawing;
using DRARAVAN.Drawing.UI;
using DRARAVAN.Input;

namespace DRARAVAN.Games.AvatarSnowballFight.Screens
{
    /// <summary>
    /// Top Players: each gamer of the high-score table with their total points, best first; B or
    /// Back returns to the main menu.
    /// </summary>
    public class HighScoresScreen : Screen
    {
        private AvatarSnowballFightGame _game;

        public HighScoresScreen(AvatarSnowballFightGame game)
            : base(false, false)
        {
            _game = game;
        }

        protected override void OnDraw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
            SpriteFont font = _game._UIFont;
            Rectangle safeArea = device.Viewport.TitleSafeArea;
            // Names start a quarter of the safe width in from the left, and points end a quarter
            // in from the right; for example, a safe area at x = 64 that is 1152 wide puts names
            // at x = 352 and right-aligns points to x = 928.
            Vector2 position = new Vector2(safeArea.Left + safeArea.Width / 4, safeArea.Top);

            spriteBatch.Begin();
            DrawingTools.DrawOutlinedText(spriteBatch, font, "Top Players", position, Color.Red, Color.Black, 2);
            // The table is kept sorted, so it is listed as it stands, as many rows as fit.
            for (int i = 0; i < _game.HighScores.Scores.Count && position.Y + font.LineSpacing * 3 < safeArea.Bottom; i++)
            {
                // Y moves down before each row is drawn, so row 1 sits one line below the title;
                // the loop check keeps every row ending at least one line above the bottom, where
                // the B Back hint is drawn.
                position.Y += font.LineSpacing;
                SnowballPlayerStats stats = _game.HighScores.Scores[i];
                DrawingTools.DrawOutlinedText(spriteBatch, font, (i + 1) + ". " + stats.GamerTag, position, Color.White, Color.Black, 2);
                string points = stats.TotalPoints.ToString();
                // Points are right-aligned by taking their measured width away from the column's
                // right edge.
                DrawingTools.DrawOutlinedText(spriteBatch, font, points, new Vector2(safeArea.Right - safeArea.Width / 4 - font.MeasureString(points).X, position.Y), Color.White, Color.Black, 2);
            }
            DrawingTools.DrawOutlinedText(spriteBatch, font, "B Back", new Vector2(safeArea.Left, safeArea.Bottom - font.LineSpacing), Color.White, Color.Black, 2);
            spriteBatch.End();

            base.OnDraw(device, spriteBatch, gameTime);
        }

        protected override void OnPlayerInput(GameController controller, GameTime gameTime)
        {
            // Either button closes the screen, and the base handler still runs afterwards.
            if (controller.PressedButtons.B == ButtonState.Pressed || controller.PressedButtons.Back == ButtonState.Pressed)
            {
                Close();
            }

            base.OnPlayerInput(controller, gameTime);
        }
    }
}
