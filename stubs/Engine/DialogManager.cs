// Stand-in for the in-house engine's message boxes (DRARAVAN): one modal box at a time, answered with the pad.
using System;
using System.Collections.Generic;
using DRARAVAN.Drawing;
using DRARAVAN.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DRARAVAN
{
    /// <summary>
    /// While a box shows, it takes all input: up and down pick a button, A answers with its index,
    /// B with null. Boxes asked for while one shows wait their turn.
    /// </summary>
    public class DialogManager
    {
        class Box
        {
            public PlayerIndex Player;
            public string Title;
            public string Text;
            public string[] Buttons;
            public int Focus;
            public Action<int?> Callback;
        }

        readonly Queue<Box> _boxes = new Queue<Box>();

        /// <summary>The title of the box showing, or null.</summary>
        public string Title
        {
            get { return _boxes.Count == 0 ? null : _boxes.Peek().Title; }
        }

        public void ShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, Action<int?> callback, object state)
        {
            _boxes.Enqueue(new Box { Player = player, Title = title, Text = text, Buttons = new List<string>(buttons).ToArray(), Focus = focusButton, Callback = callback });
        }

        /// <summary>Returns false when no box shows, so the screens take the input.</summary>
        public bool HandleInput(InputManager input)
        {
            if (_boxes.Count == 0)
            {
                return false;
            }
            Box box = _boxes.Peek();
            GameController controller = input.Controllers[(int)box.Player];
            if (controller.MenuDown || controller.MenuUp)
            {
                box.Focus = (box.Focus + (controller.MenuDown ? 1 : box.Buttons.Length - 1)) % box.Buttons.Length;
            }
            int? answer = null;
            if (controller.PressedButtons.A == ButtonState.Pressed || controller.PressedButtons.B == ButtonState.Pressed)
            {
                if (controller.PressedButtons.A == ButtonState.Pressed)
                {
                    answer = box.Focus;
                }
                _boxes.Dequeue();
                if (box.Callback != null)
                {
                    box.Callback(answer);
                }
            }
            return true;
        }

        public void Draw(GraphicsDevice device, SpriteBatch spriteBatch, SpriteFont font, Texture2D blank)
        {
            if (_boxes.Count == 0)
            {
                return;
            }
            Box box = _boxes.Peek();
            Rectangle area = device.Viewport.Bounds;
            Rectangle frame = new Rectangle(area.Width / 6, area.Height / 4, area.Width * 2 / 3, area.Height / 2);
            spriteBatch.Begin();
            spriteBatch.Draw(blank, area, Color.Black * 0.5f);
            spriteBatch.Draw(blank, frame, Color.DarkSlateGray);
            Vector2 position = new Vector2(frame.Left + 20, frame.Top + 20);
            DrawingTools.DrawOutlinedText(spriteBatch, font, box.Title, position, Color.Yellow, Color.Black, 1);
            position.Y += font.LineSpacing * 1.5f;
            foreach (string line in Wrap(font, box.Text, frame.Width - 40))
            {
                spriteBatch.DrawString(font, line, position, Color.White);
                position.Y += font.LineSpacing;
            }
            position.Y += font.LineSpacing / 2;
            for (int i = 0; i < box.Buttons.Length; i++)
            {
                DrawingTools.DrawOutlinedText(spriteBatch, font, box.Buttons[i], position, i == box.Focus ? Color.Red : Color.White, Color.Black, 1);
                position.Y += font.LineSpacing;
            }
            spriteBatch.End();
        }

        static IEnumerable<string> Wrap(SpriteFont font, string text, float width)
        {
            foreach (string paragraph in text.Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string next = line.Length == 0 ? word : line + " " + word;
                    if (font.MeasureString(next).X > width && line.Length > 0)
                    {
                        yield return line;
                        next = word;
                    }
                    line = next;
                }
                yield return line;
            }
        }
    }
}
