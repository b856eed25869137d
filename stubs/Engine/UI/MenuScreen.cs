// Stand-in for the in-house engine's menu screen (DRARAVAN.Drawing.UI): a list of buttons picked with the pad.
using System;
using System.Collections.Generic;
using DRARAVAN.Audio;
using DRARAVAN.Drawing.UI.Controls;
using DRARAVAN.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DRARAVAN.Drawing.UI
{
    /// <summary>
    /// Up and down move the selection, A raises MenuItemSelected, B takes the menu off its group.
    /// </summary>
    public class MenuScreen : Screen
    {
        public MenuScreen(bool isPopup)
            : base(isPopup, false)
        {
        }

        public List<ButtonControl> Controls { get; } = new List<ButtonControl>();
        public int SelectedIndex { get; set; }
        public float MenuStart { get; set; }
        public string ClickSound { get; set; }
        public string SelectSound { get; set; }
        public Texture2D BackgroundImage { get; set; }

        public event EventHandler<SelectedControlArgs> MenuItemSelected;

        protected override void OnPlayerInput(GameController controller, GameTime gameTime)
        {
            if (Controls.Count > 0)
            {
                int move = controller.MenuDown ? 1 : controller.MenuUp ? -1 : 0;
                if (move != 0)
                {
                    SelectedIndex = (SelectedIndex + move + Controls.Count) % Controls.Count;
                    SoundManager.Instance.PlayInstance(SelectSound);
                }
                SelectedIndex = Math.Min(Math.Max(SelectedIndex, 0), Controls.Count - 1);
                if (controller.PressedButtons.A == ButtonState.Pressed)
                {
                    SoundManager.Instance.PlayInstance(ClickSound);
                    if (MenuItemSelected != null)
                    {
                        MenuItemSelected(this, new SelectedControlArgs(Controls[SelectedIndex]));
                    }
                }
                else if (controller.PressedButtons.B == ButtonState.Pressed)
                {
                    Close();
                }
            }
            base.OnPlayerInput(controller, gameTime);
        }

        protected override void OnDraw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
            Viewport port = device.Viewport;
            spriteBatch.Begin();
            if (BackgroundImage != null)
            {
                float scale = port.Height / 1080.0f;
                int width = (int)(BackgroundImage.Width * scale);
                spriteBatch.Draw(BackgroundImage, new Rectangle((port.Width - width) / 2, 0, width, (int)(BackgroundImage.Height * scale)), Color.White);
            }
            float y = MenuStart;
            for (int i = 0; i < Controls.Count; i++)
            {
                ButtonControl button = Controls[i];
                Vector2 size = button.Font.MeasureString(button.Text);
                button.Location = new Vector2((port.Width - size.X) / 2, y);
                button.Draw(spriteBatch, i == SelectedIndex);
                y += button.Font.LineSpacing;
            }
            spriteBatch.End();
            base.OnDraw(device, spriteBatch, gameTime);
        }
    }
}
