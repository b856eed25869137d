// Stand-in for the in-house engine's draw event data (DRARAVAN.Drawing).
using System;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing
{
    public class DrawEventArgs : EventArgs
    {
        public DrawEventArgs(GraphicsDevice device)
        {
            Device = device;
        }

        public GraphicsDevice Device { get; private set; }
    }
}
