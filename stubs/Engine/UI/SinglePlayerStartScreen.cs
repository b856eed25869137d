// Stand-in for the in-house engine's "press Start" screen (DRARAVAN.Drawing.UI): records the pad that pressed Start.
using System;
using DRARAVAN.Audio;
using DRARAVAN.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace DRARAVAN.Drawing.UI
{
    /// <summary>
    /// Start on any pad sets SelectedPlayer to that pad and raises OnStartPressed; Back takes the
    /// screen off its group.
    /// </summary>
    public class SinglePlayerStartScreen : Screen
    {
        public SinglePlayerStartScreen(bool isPopup)
            : base(isPopup, false)
        {
        }

        public string ClickSound { get; set; }

        public event EventHandler OnStartPressed;

        protected override void OnInput(InputManager inputManager, GameTime gameTime)
        {
            foreach (GameController controller in inputManager.Controllers)
            {
                if (controller.PressedButtons.Start == ButtonState.Pressed)
                {
                    SelectedPlayer = controller.PlayerIndex;
                    SoundManager.Instance.PlayInstance(ClickSound);
                    if (OnStartPressed != null)
                    {
                        OnStartPressed(this, EventArgs.Empty);
                    }
                    return;
                }
            }
            if (inputManager.ButtonsPressed.Back == ButtonState.Pressed)
            {
                Close();
            }
        }
    }
}
