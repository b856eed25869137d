// Stand-in for the in-house engine's collision (DRARAVAN.Drawing.Collision): an oriented ellipsoid.
using Microsoft.Xna.Framework;

namespace DRARAVAN.Drawing.Collision
{
    public struct Ellipsoid
    {
        public Ellipsoid(Vector3 center, Vector3 radii, Quaternion orientation)
        {
            Center = center;
            Radii = radii;
            Orientation = orientation;
        }

        public Vector3 Center { get; private set; }
        public Vector3 Radii { get; private set; }
        public Quaternion Orientation { get; private set; }
    }
}
