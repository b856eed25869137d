// Stand-in for the in-house engine's on-screen console (DRARAVAN.Drawing.UI.Controls): shows the last GameConsole lines.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing.UI.Controls
{
    public class ConsoleControl : Control
    {
        readonly SpriteFont _font;
        readonly List<string> _lines = new List<string>();

        public ConsoleControl(SpriteFont font)
        {
            _font = font;
        }

        /// <summary>Makes this control the one that GameConsole.WriteLine writes to.</summary>
        public void GrabConsole()
        {
            GameConsole.Output = this;
        }

        internal void Add(string line)
        {
            _lines.Add(line);
            int fit = System.Math.Max(1, (int)(Size.Y / _font.LineSpacing));
            while (_lines.Count > fit)
            {
                _lines.RemoveAt(0);
            }
        }

        /// <summary>Begins and ends the SpriteBatch itself.</summary>
        public void Draw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime, bool background)
        {
            spriteBatch.Begin();
            if (background)
            {
                spriteBatch.Draw(TASGame.Instance.DummyTexture, new Rectangle((int)Location.X, (int)Location.Y, (int)Size.X, (int)Size.Y), Color.Black * 0.5f);
            }
            Vector2 position = Location;
            foreach (string line in _lines)
            {
                DrawingTools.DrawOutlinedText(spriteBatch, _font, line, position, Color.White, Color.Black, 1);
                position.Y += _font.LineSpacing;
            }
            spriteBatch.End();
        }
    }
}
