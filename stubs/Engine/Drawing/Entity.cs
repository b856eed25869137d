// Stand-in for the in-house engine's scene graph (DRARAVAN.Drawing): a node with children, transforms, physics and collision hooks.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing
{
    public class Entity
    {
        private List<Entity> _updating = new List<Entity>();

        public Entity()
        {
            Children = new EntityCollection(this);
            LocalRotation = Quaternion.Identity;
            LocalScale = Vector3.One;
            Visible = true;
            EntityColor = Color.White;
        }

        public EntityCollection Children { get; private set; }

        /// <summary>
        /// The entity holding this one in its Children; null when detached.
        /// </summary>
        public Entity Parent { get; internal set; }

        /// <summary>
        /// The scene at the root of this entity's tree, or null when the root is not a scene.
        /// </summary>
        public Scene Scene
        {
            get
            {
                Entity root = this;
                while (root.Parent != null)
                {
                    root = root.Parent;
                }
                return root as Scene;
            }
        }

        public string Name { get; set; }
        public Vector3 LocalPosition { get; set; }
        public Quaternion LocalRotation { get; set; }
        public Vector3 LocalScale { get; set; }
        public bool Visible { get; set; }
        public int DrawPriority { get; set; }
        public bool AlphaSort { get; set; }
        public BlendState BlendState { get; set; }
        public RasterizerState RasterizerState { get; set; }
        public SamplerState SamplerState { get; set; }
        public Color EntityColor { get; set; }
        public bool Collider { get; set; }
        public bool Collidee { get; set; }
        public PhysicsComponent Physics { get; set; }

        public Matrix LocalToParent
        {
            get
            {
                return Matrix.CreateScale(LocalScale) * Matrix.CreateFromQuaternion(LocalRotation) *
                    Matrix.CreateTranslation(LocalPosition);
            }
            set
            {
                Vector3 scale;
                Quaternion rotation;
                Vector3 position;
                value.Decompose(out scale, out rotation, out position);
                LocalScale = scale;
                LocalRotation = rotation;
                LocalPosition = position;
            }
        }

        public Matrix LocalToWorld
        {
            get { return Parent == null ? LocalToParent : LocalToParent * Parent.LocalToWorld; }
        }

        public Matrix WorldToLocal
        {
            get { return Matrix.Invert(LocalToWorld); }
        }

        public Vector3 WorldPosition
        {
            get { return LocalToWorld.Translation; }
        }

        public void RemoveFromParent()
        {
            if (Parent != null)
            {
                Parent.Children.Remove(this);
            }
        }

        /// <summary>
        /// One frame: OnUpdate (which updates the children), then the physics integration.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            OnUpdate(gameTime);
            if (Physics != null)
            {
                Physics.Update(gameTime);
            }
        }

        /// <summary>
        /// Updates the children; a child added or removed meanwhile waits for the next frame.
        /// </summary>
        protected virtual void OnUpdate(GameTime gameTime)
        {
            _updating.Clear();
            _updating.AddRange(Children);
            foreach (Entity child in _updating)
            {
                if (child.Parent == this)
                {
                    child.Update(gameTime);
                }
            }
        }

        /// <summary>
        /// Draws this entity alone; the scene calls it for each visible entity in draw order.
        /// </summary>
        public virtual void Draw(GraphicsDevice device, Camera camera, GameTime gameTime)
        {
        }

        protected bool CollidesAgainist(Entity e)
        {
            return e != this && e.Collidee && e.Scene == Scene;
        }

        /// <summary>
        /// The collision pass of a Collider: each collidee it collides against that
        /// ResolveCollsion reports a hit with gets OnCollisionWith.
        /// </summary>
        public virtual void ResolveCollsions(List<Entity> collidees, GameTime gameTime)
        {
            for (int i = 0; i < collidees.Count; i++)
            {
                Entity e = collidees[i];
                Plane plane;
                if (CollidesAgainist(e) && ResolveCollsion(e, out plane, gameTime))
                {
                    OnCollisionWith(e, plane);
                }
            }
        }

        /// <summary>
        /// A plain entity has no shape of its own, so it meets nothing; subclasses with one override this.
        /// </summary>
        public virtual bool ResolveCollsion(Entity e, out Plane collisionPlane, GameTime gameTime)
        {
            collisionPlane = new Plane();
            return false;
        }

        public virtual void OnCollisionWith(Entity e, Plane collisionPlane)
        {
        }
    }
}
