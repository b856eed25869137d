// Stand-in for the in-house engine's physics (DRARAVAN.Drawing): the base of an entity's Physics.
using Microsoft.Xna.Framework;

namespace DRARAVAN.Drawing
{
    public abstract class PhysicsComponent
    {
        protected PhysicsComponent(Entity owner)
        {
            Owner = owner;
        }

        public Entity Owner { get; private set; }

        /// <summary>
        /// Moves the owner on by one frame; the owner calls it after its OnUpdate.
        /// </summary>
        public abstract void Update(GameTime gameTime);
    }
}
