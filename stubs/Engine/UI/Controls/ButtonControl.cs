// Stand-in for the in-house engine's menu button (DRARAVAN.Drawing.UI.Controls): a line of text.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing.UI.Controls
{
    public class ButtonControl : Control
    {
        public ButtonControl(string text, SpriteFont font)
        {
            Text = text;
            Font = font;
            Color = Color.White;
            SelectedColor = Color.Red;
        }

        public string Text { get; set; }
        public SpriteFont Font { get; private set; }
        public Color Color { get; set; }
        public Color SelectedColor { get; set; }

        /// <summary>Draws inside a begun SpriteBatch.</summary>
        public void Draw(SpriteBatch spriteBatch, bool selected)
        {
            DrawingTools.DrawOutlinedText(spriteBatch, Font, Text, Location, selected ? SelectedColor : Color, Color.Black, 2);
        }
    }
}
