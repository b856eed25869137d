// Stand-in for the in-house engine's physics (DRARAVAN.Drawing): velocity and acceleration integrated each frame.
using Microsoft.Xna.Framework;

namespace DRARAVAN.Drawing
{
    public class BasicPhysics : PhysicsComponent
    {
        public BasicPhysics(Entity owner)
            : base(owner)
        {
        }

        public static Vector3 Gravity
        {
            get { return new Vector3(0, -9.8f, 0); }
        }

        public Vector3 WorldVelocity { get; set; }
        public Vector3 WorldAcceleration { get; set; }

        /// <summary>
        /// The velocity in the owner's own frame: (strafe, up, -forward).
        /// </summary>
        public Vector3 LocalVelocity
        {
            get { return Vector3.Transform(WorldVelocity, Quaternion.Inverse(OwnerRotation())); }
            set { WorldVelocity = Vector3.Transform(value, OwnerRotation()); }
        }

        private Quaternion OwnerRotation()
        {
            Vector3 scale;
            Quaternion rotation;
            Vector3 position;
            Owner.LocalToWorld.Decompose(out scale, out rotation, out position);
            return rotation;
        }

        /// <summary>
        /// Bounces off a surface: the velocity along the normal is turned back, scaled by elasticity.
        /// </summary>
        public void Reflect(Vector3 normal, float elasticity)
        {
            normal.Normalize();
            WorldVelocity -= (1 + elasticity) * Vector3.Dot(WorldVelocity, normal) * normal;
        }

        /// <summary>
        /// Moves the owner by this frame's velocity, then applies the acceleration.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            Vector3 move = WorldVelocity * dt;
            if (Owner.Parent != null)
            {
                move = Vector3.TransformNormal(move, Owner.Parent.WorldToLocal);
            }
            Owner.LocalPosition += move;
            WorldVelocity += WorldAcceleration * dt;
        }
    }
}
