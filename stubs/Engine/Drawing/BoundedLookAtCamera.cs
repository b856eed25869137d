// Stand-in for the in-house engine's cameras (DRARAVAN.Drawing): a look-at camera pulled in front of level geometry.
using DRARAVAN.Drawing.Collision;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Drawing
{
    public class BoundedLookAtCamera : LookAtCamera
    {
        private BSPTree _tree;

        /// <summary>
        /// collidableTypes names the kinds of geometry that stop the camera; the stand-in's tree
        /// holds one kind only, so all of it does.
        /// </summary>
        public BoundedLookAtCamera(BSPTree tree, int collidableTypes)
        {
            _tree = tree;
        }

        /// <summary>
        /// When geometry lies between the target and the camera, the eye moves in to just before it.
        /// </summary>
        protected override Vector3 Eye
        {
            get
            {
                Vector3 eye = WorldPosition;
                if (LookAtEntity == null)
                {
                    return eye;
                }
                LineF3D line = new LineF3D(LookAtEntity.WorldPosition, eye);
                Triangle3D hit = new Triangle3D();
                float? t = _tree.CollidesWith(line, ref hit);
                return t == null ? eye : line.GetValue(t.Value * 0.9f);
            }
        }
    }
}
