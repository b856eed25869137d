// Stand-in for the in-house engine's scene graph (DRARAVAN.Drawing): an entity's children, keeping each child's Parent.
using System.Collections.Generic;

namespace DRARAVAN.Drawing
{
    public class EntityCollection : List<Entity>
    {
        private readonly Entity _owner;

        internal EntityCollection(Entity owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Adds the entity, taking it from its old parent first.
        /// </summary>
        public new void Add(Entity item)
        {
            item.RemoveFromParent();
            base.Add(item);
            item.Parent = _owner;
        }

        public new bool Remove(Entity item)
        {
            if (!base.Remove(item))
            {
                return false;
            }
            item.Parent = null;
            return true;
        }

        public new void Clear()
        {
            foreach (Entity item in this)
            {
                item.Parent = null;
            }
            base.Clear();
        }
    }
}
