// Stand-in for the in-house engine's input manager (DRARAVAN.Input): polls the four pads each frame.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace DRARAVAN.Input
{
    public class InputManager
    {
        public InputManager()
        {
            Controllers = new GameController[4];
            for (int i = 0; i < Controllers.Length; i++)
            {
                Controllers[i] = new GameController((PlayerIndex)i);
            }
        }

        public GameController[] Controllers { get; private set; }

        /// <summary>Buttons newly pressed this frame on any pad.</summary>
        public GamePadButtons ButtonsPressed { get; private set; }

        public void Update()
        {
            Buttons pressed = 0;
            foreach (GameController controller in Controllers)
            {
                controller.Update();
                pressed |= controller.PressedMask;
            }
            ButtonsPressed = new GamePadButtons(pressed);
        }
    }
}
