// Stand-in for the in-house engine's cameras (DRARAVAN.Drawing): a camera entity looking down its own -Z.
using Microsoft.Xna.Framework;

namespace DRARAVAN.Drawing
{
    public class Camera : Entity
    {
        public Camera()
        {
            Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 16f / 9f, 0.1f, 1000f);
        }

        public virtual Matrix View
        {
            get { return WorldToLocal; }
        }

        public Matrix Projection { get; set; }
    }
}
