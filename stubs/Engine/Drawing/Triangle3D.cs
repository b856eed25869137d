// Stand-in for the in-house engine's geometry (DRARAVAN.Drawing): a triangle in space.
using Microsoft.Xna.Framework;

namespace DRARAVAN.Drawing
{
    public struct Triangle3D
    {
        public Triangle3D(Vector3 a, Vector3 b, Vector3 c)
        {
            A = a;
            B = b;
            C = c;
        }

        public Vector3 A { get; private set; }
        public Vector3 B { get; private set; }
        public Vector3 C { get; private set; }

        /// <summary>
        /// The triangle's plane; the normal is (B - A) x (C - A), so A, B, C running
        /// counter-clockwise seen from above give an upward normal.
        /// </summary>
        public Plane GetPlane()
        {
            return new Plane(A, B, C);
        }
    }
}
