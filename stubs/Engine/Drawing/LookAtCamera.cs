// Stand-in for the in-house engine's cameras (DRARAVAN.Drawing): a camera that always faces an entity.
using Microsoft.Xna.Framework;

namespace DRARAVAN.Drawing
{
    public class LookAtCamera : Camera
    {
        public Entity LookAtEntity { get; set; }

        /// <summary>
        /// Where the camera's eye is this frame.
        /// </summary>
        protected virtual Vector3 Eye
        {
            get { return WorldPosition; }
        }

        public override Matrix View
        {
            get
            {
                return LookAtEntity == null ? base.View
                    : Matrix.CreateLookAt(Eye, LookAtEntity.WorldPosition, Vector3.Up);
            }
        }
    }
}
