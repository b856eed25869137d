// Stand-in for the in-house engine's geometry (DRARAVAN.Drawing): the points within a radius of a segment.
using Microsoft.Xna.Framework;

namespace DRARAVAN.Drawing
{
    public class Capsule
    {
        public Capsule(LineF3D axis, float radius)
        {
            Axis = axis;
            Radius = radius;
        }

        public LineF3D Axis { get; private set; }
        public float Radius { get; private set; }

        public bool Contains(Vector3 point)
        {
            Vector3 u = Axis.End - Axis.Start;
            float t = u.LengthSquared() > 0 ? MathHelper.Clamp(Vector3.Dot(point - Axis.Start, u) / u.LengthSquared(), 0, 1) : 0;
            return Vector3.DistanceSquared(point, Axis.GetValue(t)) <= Radius * Radius;
        }
    }
}
