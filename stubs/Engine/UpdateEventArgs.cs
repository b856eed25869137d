// Stand-in for the in-house engine's update event data (DRARAVAN).
using System;
using Microsoft.Xna.Framework;

namespace DRARAVAN
{
    public class UpdateEventArgs : EventArgs
    {
        public UpdateEventArgs(GameTime gameTime)
        {
            GameTime = gameTime;
        }

        public GameTime GameTime { get; private set; }
    }
}
