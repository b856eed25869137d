// Stand-in for the in-house engine's 2D text helpers (DRARAVAN.Drawing).
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing
{
    public static class DrawingTools
    {
        /// <summary>For tests: told of each text drawn, and where.</summary>
        public static event System.Action<string, Vector2> TextDrawn;

        /// <summary>Draws text with an outline of the given thickness, inside a begun SpriteBatch.</summary>
        public static void DrawOutlinedText(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 position, Color fill, Color outline, int thickness)
        {
            for (int x = -thickness; x <= thickness; x += thickness)
            {
                for (int y = -thickness; y <= thickness; y += thickness)
                {
                    spriteBatch.DrawString(font, text, position + new Vector2(x, y), outline);
                }
            }
            spriteBatch.DrawString(font, text, position, fill);
            if (TextDrawn != null)
            {
                TextDrawn(text, position);
            }
        }

        public static void DrawOutlinedText(SpriteBatch spriteBatch, SpriteFont font, StringBuilder text, Vector2 position, Color fill, Color outline, int thickness)
        {
            DrawOutlinedText(spriteBatch, font, text.ToString(), position, fill, outline, thickness);
        }
    }
}
