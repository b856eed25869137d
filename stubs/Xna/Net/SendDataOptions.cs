// Stand-in for XNA's SendDataOptions: the stand-in session delivers every packet, reliably and in order, whatever is asked.
using System;

namespace Microsoft.Xna.Framework.Net
{
    [Flags]
    public enum SendDataOptions
    {
        Reliable = 1,
        InOrder = 2,
        ReliableInOrder = 3,
    }
}
