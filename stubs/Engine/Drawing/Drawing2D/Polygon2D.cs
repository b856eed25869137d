// Stand-in for the in-house engine's 2D geometry (DRARAVAN.Drawing.Drawing2D): a closed polygon in the plane.
using Microsoft.Xna.Framework;

namespace DRARAVAN.Drawing.Drawing2D
{
    public class Polygon2D
    {
        private Vector2[] _points;

        public Polygon2D(params Vector2[] points)
        {
            _points = points;
        }

        /// <summary>
        /// A place where a path meets the polygon; the game only names the type.
        /// </summary>
        public struct IntersectionData
        {
        }

        /// <summary>
        /// Even-odd test: whether the point is inside the outline.
        /// </summary>
        public bool Contains(Vector2 point)
        {
            bool inside = false;
            for (int i = 0, j = _points.Length - 1; i < _points.Length; j = i++)
            {
                Vector2 a = _points[i];
                Vector2 b = _points[j];
                if ((a.Y > point.Y) != (b.Y > point.Y) &&
                    point.X < a.X + (point.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y))
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>
        /// The vector from the point to the nearest point of the outline.
        /// </summary>
        public Vector2 ShortestVectorTo(Vector2 point)
        {
            Vector2 best = Vector2.Zero;
            float bestLength = float.MaxValue;
            for (int i = 0, j = _points.Length - 1; i < _points.Length; j = i++)
            {
                Vector2 edge = _points[i] - _points[j];
                float t = edge.LengthSquared() > 0
                    ? MathHelper.Clamp(Vector2.Dot(point - _points[j], edge) / edge.LengthSquared(), 0, 1) : 0;
                Vector2 toEdge = _points[j] + edge * t - point;
                if (toEdge.LengthSquared() < bestLength)
                {
                    bestLength = toEdge.LengthSquared();
                    best = toEdge;
                }
            }
            return best;
        }
    }
}
