// Stand-in for the in-house engine's input event data (DRARAVAN.Input).
using System;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Input
{
    public class ControllerInputEventArgs : EventArgs
    {
        public ControllerInputEventArgs(GameController controller, GameTime gameTime)
        {
            Controller = controller;
            GameTime = gameTime;
        }

        public GameController Controller { get; private set; }
        public GameTime GameTime { get; private set; }
    }
}
