// Stand-in for the in-house engine's 2D geometry (DRARAVAN.Drawing.Drawing2D): a line segment in the plane.
using Microsoft.Xna.Framework;

namespace DRARAVAN.Drawing.Drawing2D
{
    public struct LineF2D
    {
        public LineF2D(Vector2 start, Vector2 end)
        {
            Start = start;
            End = end;
        }

        public Vector2 Start { get; private set; }
        public Vector2 End { get; private set; }
    }
}
