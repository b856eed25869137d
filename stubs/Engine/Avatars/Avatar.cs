// Stand-in for the in-house engine's avatar library (DRARAVAN.Avatars): an avatar entity with animations, queued actions and bone parts; it draws nothing.
using System.Collections.Generic;
using DRARAVAN.Avatars.Actions;
using DRARAVAN.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Avatars
{
    public class Avatar : Entity
    {
        public SignedInGamer _signedInGamer;

        Dictionary<AvatarBone, Entity> _parts = new Dictionary<AvatarBone, Entity>();
        State _currentAction;

        /// <summary>
        /// The avatar of the gamer signed in on that pad. No avatar service here, so the gamer gets a
        /// random description.
        /// </summary>
        public Avatar(AvatarAnimationManager animationManager, PlayerIndex index)
            : this(animationManager, AvatarDescription.CreateRandom())
        {
            _signedInGamer = Gamer.SignedInGamers[index];
        }

        public Avatar(AvatarAnimationManager animationManager, AvatarDescription description)
        {
            AnimationManager = animationManager;
            AnimationSpeed = 1.0f;
            CurrentAnimations = new List<AnimationID>();
            ActionQueue = new Queue<State>();
            Description = description;
            AvatarRenderer = new AvatarRenderer(description);
        }

        /// <summary>
        /// A remote avatar whose description arrives later through SetDescription; a random one
        /// stands in until then (XNA's loading effect draws nothing here).
        /// </summary>
        public Avatar(AvatarAnimationManager animationManager, bool useLoadingEffect)
            : this(animationManager, AvatarDescription.CreateRandom())
        {
        }

        public SignedInGamer SignedInGamer
        {
            get { return _signedInGamer; }
        }

        public AvatarDescription Description { get; private set; }
        public AvatarRenderer AvatarRenderer { get; private set; }
        public AvatarRendererState AvatarState
        {
            get { return AvatarRenderer.State; }
        }

        public List<AnimationID> CurrentAnimations { get; private set; }
        public float AnimationSpeed { get; set; }
        public Queue<State> ActionQueue { get; private set; }
        internal AvatarAnimationManager AnimationManager { get; private set; }

        public float AvatarHeight
        {
            get { return Description.Height; }
        }

        public bool IsVisibleAvatar(GraphicsDevice graphicsDevice)
        {
            return AvatarRenderer.State == AvatarRendererState.Ready;
        }

        /// <summary>
        /// A child entity that stands for the bone, at a fixed offset for an avatar facing -Z.
        /// </summary>
        public Entity GetAvatarPart(AvatarBone bone)
        {
            Entity part;
            if (!_parts.TryGetValue(bone, out part))
            {
                part = new Entity();
                switch (bone)
                {
                    case AvatarBone.Head:
                        part.LocalPosition = new Vector3(0, 1.6f, 0);
                        break;
                    case AvatarBone.WristLeft:
                        part.LocalPosition = new Vector3(-0.3f, 0.85f, 0);
                        break;
                    case AvatarBone.WristRight:
                        part.LocalPosition = new Vector3(0.3f, 0.85f, 0);
                        break;
                    case AvatarBone.SpecialRight:
                        part.LocalPosition = new Vector3(0.3f, 0.8f, -0.05f);
                        break;
                    default:
                        part.LocalPosition = new Vector3(0, 1.0f, 0);
                        break;
                }
                _parts.Add(bone, part);
                Children.Add(part);
            }
            return part;
        }

        public void ResetActions()
        {
            ActionQueue.Clear();
            _currentAction = null;
        }

        /// <summary>
        /// Applies a description received as its bytes (AvatarDescription.Description). The new
        /// renderer keeps the lights of the old one.
        /// </summary>
        public void SetDescription(byte[] description)
        {
            AvatarRenderer old = AvatarRenderer;
            Description = new AvatarDescription(description);
            AvatarRenderer = new AvatarRenderer(Description);
            AvatarRenderer.LightDirection = old.LightDirection;
            AvatarRenderer.AmbientLightColor = old.AmbientLightColor;
            AvatarRenderer.LightColor = old.LightColor;
            OnDescriptionChanged();
        }

        protected virtual void OnDescriptionChanged()
        {
        }

        protected virtual void OnActionStarted(State action)
        {
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            if (_currentAction == null && ActionQueue.Count > 0)
            {
                _currentAction = ActionQueue.Dequeue();
                _currentAction.Start(this);
                OnActionStarted(_currentAction);
            }
            if (_currentAction != null && _currentAction.Update(this, gameTime))
                _currentAction = null;
            base.OnUpdate(gameTime);
        }
    }
}
