// Stand-in for the in-house engine's scene graph (DRARAVAN.Drawing): the root entity that updates, collides and draws its tree.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing
{
    public class Scene : Entity
    {
        private List<Entity> _colliders = new List<Entity>();
        private List<Entity> _collidees = new List<Entity>();
        private List<Entity> _drawList = new List<Entity>();

        public Camera ActiveCamera { get; set; }

        /// <summary>
        /// Updates every entity (its OnUpdate, then its physics), then runs the collision pass:
        /// each Collider still in the scene against the Collidees.
        /// </summary>
        protected override void OnUpdate(GameTime gameTime)
        {
            base.OnUpdate(gameTime);
            _colliders.Clear();
            _collidees.Clear();
            Gather(this);
            foreach (Entity collider in _colliders)
            {
                if (collider.Scene == this)
                {
                    collider.ResolveCollsions(_collidees, gameTime);
                }
            }
        }

        private void Gather(Entity entity)
        {
            foreach (Entity child in entity.Children)
            {
                if (child.Collider)
                {
                    _colliders.Add(child);
                }
                if (child.Collidee)
                {
                    _collidees.Add(child);
                }
                Gather(child);
            }
        }

        /// <summary>
        /// Draws the visible entities through the active camera, lower DrawPriority first; within
        /// a priority, AlphaSort entities come last, farthest first.
        /// </summary>
        public void Draw(GraphicsDevice device, GameTime gameTime)
        {
            Camera camera = ActiveCamera;
            if (camera == null)
            {
                return;
            }
            _drawList.Clear();
            GatherVisible(this);
            Vector3 eye = camera.WorldPosition;
            device.DepthStencilState = DepthStencilState.Default;
            foreach (Entity entity in _drawList.OrderBy(e => e.DrawPriority).ThenBy(e => e.AlphaSort)
                .ThenByDescending(e => e.AlphaSort ? Vector3.DistanceSquared(e.WorldPosition, eye) : 0))
            {
                device.BlendState = Inherited(entity, e => e.BlendState) ?? BlendState.Opaque;
                device.RasterizerState = Inherited(entity, e => e.RasterizerState) ?? RasterizerState.CullCounterClockwise;
                device.SamplerStates[0] = Inherited(entity, e => e.SamplerState) ?? SamplerState.LinearWrap;
                entity.Draw(device, camera, gameTime);
            }
        }

        private void GatherVisible(Entity entity)
        {
            foreach (Entity child in entity.Children)
            {
                if (child.Visible)
                {
                    _drawList.Add(child);
                    GatherVisible(child);
                }
            }
        }

        /// <summary>
        /// A render state set on an entity holds for its children unless they set their own.
        /// </summary>
        private static T Inherited<T>(Entity entity, System.Func<Entity, T> state) where T : class
        {
            for (; entity != null; entity = entity.Parent)
            {
                if (state(entity) != null)
                {
                    return state(entity);
                }
            }
            return null;
        }
    }
}
