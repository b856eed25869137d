// Stand-in for the in-house engine's avatar library (DRARAVAN.Avatars.Actions): an action an avatar runs from its ActionQueue.
using Microsoft.Xna.Framework;

namespace DRARAVAN.Avatars.Actions
{
    /// <summary>
    /// The avatar starts its queued actions one at a time: Start once, then Update every frame until
    /// it returns true, then the next one. An action that only overrides Start is done at once.
    /// </summary>
    public class State
    {
        public virtual void Start(Avatar avatar)
        {
        }

        public virtual bool Update(Avatar avatar, GameTime gameTime)
        {
            return true;
        }
    }
}
