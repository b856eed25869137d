using System;
using DRARAVAN.Drawing;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Net;

namespace DRARAVAN.Games.AvatarSnowballFight
{
    /// <summary>
    /// Represents an entity which can be collided with and
    /// possibley consumed
    /// </summary>
    public abstract class GameItemEntity : Entity
    {
        public enum States
        {
            Setup,
            Active,
            Die
        }

        /// <summary>
        /// Shared across every item type and never reset, so ids keep rising for the whole process.
        /// </summary>
        private static int nextItemID = 1;
        public ModelEntity ModelEntity;
        public int ID;
        public abstract bool Shootable { get; }
        
        /// <summary>
        /// Indicates if the item is touchable or not
        /// </summary>
        public abstract bool Touchable { get; }
        /// <summary>
        /// Indicates if the item only occurs in the full version
        /// </summary>
        public abstract bool FullOnly { get; }
    
        /// <summary>
        /// The squared amount of radius the item can be hit in
        /// </summary>
        public abstract float RadiusSquared { get; }
        /// <summary>
        /// The type of the game item
        /// </summary>
        public abstract GameItemTypes ItemType { get; }
        /// <summary>
        /// Called when weaither or not the player can pick up 
        /// a speicifc item
        /// </summary>
        /// <returns></returns>
        public abstract bool Eligible(PlayerEntity player);
        /// <summary>
        /// Applies a powerup effect
        /// </summary>
        /// <param name="player"></param>
        public abstract void ApplyEffect(PlayerEntity player);
        /// <summary>
        /// The audio emitter for the item
        /// </summary>
        public AudioEmitter Emitter = new AudioEmitter();

        public States State;
        /// <summary>
        /// Indicates if the object is in its normal state
        /// </summary>
        public bool IsActive { get { return State == States.Active; } }
        /// <summary>
        /// The time this item will exist for
        /// </summary>
        public TimeSpan LifeTime;
        /// <summary>
        /// Indicates if the object was consumed or not
        /// </summary>
        public bool Consumed;
        /// <summary>
        /// Gets a new id for the item
        /// </summary>
        /// <returns></returns>
        protected static int GetItemID()
        {
            // Post-increment hands out 1, 2, 3 and so on; the counter is not guarded against
            // concurrent callers.
            return nextItemID++;
        }
        /// <summary>
        /// Makes the object act like it was never used
        /// </summary>
        /// <param name="id"></param>
        /// <param name="lifeTime"></param>
        public virtual void Reset(int id, TimeSpan lifeTime)
        {
            // Undoes the shrink applied by a dying powerup, otherwise a reused item would reappear
            // at its final scale.
            LocalScale = Vector3.One;
            ID = id;
            LifeTime = lifeTime;
            // Returns to Setup so DoSetup runs again before the recycled item becomes active.
            State = States.Setup;
            Consumed = false;
        }
        /// <summary>
        /// Creates a new object
        /// </summary>
        /// <param name="model">The base model of the itme</param>
        /// <param name="id">the unique item ID</param>
        /// <param name="lifeTime">The amount of time the ietm will 
        /// remain on the play field</param>
        public GameItemEntity(Model model, int id, TimeSpan lifeTime)
        {
            ModelEntity = new ModelEntity(model);          
            Children.Add(ModelEntity);
            LifeTime = lifeTime;
            ID = id;
            // Marks the item as something others collide against, not something that moves and
            // tests collisions itself.
            Collidee = true;
        }
        /// <summary>
        /// Performs case of Setup until returning true
        /// </summary>
        /// <param name="gameTime"></param>
        /// <returns></returns>
        protected virtual bool DoSetup(GameTime gameTime)
        {
            return true;
        }
        /// <summary>
        /// Performs ONLY case of active
        /// </summary>
        /// <param name="gameTime"></param>
        protected virtual void DoActive(GameTime gameTime)
        { }
        /// <summary>
        /// Performs case of Die until returning true (which kills the object)
        /// </summary>
        /// <param name="gameTime"></param>
        /// <returns></returns>
        protected virtual bool DoDie(GameTime gameTime)
        {
            return true;
        }
        /// <summary>
        /// Called when an item is consumed
        /// </summary>
        protected virtual void OnConsume()
        { }
        /// <summary>
        /// Makes an item die
        /// </summary>
        public void Die(bool consumed)
        {
            // Dying is one-way; a second call, such as a lifetime expiry arriving after a hit, is
            // ignored so OnConsume and the Consumed flag are set once.
            if (State != States.Die)
            {
                if (consumed)
                {
                    OnConsume();
                }
                Consumed = consumed;
                State = States.Die;
            }
        }
        /// <summary>
        /// updates the game items audio
        /// </summary>
        private void UpdateAudio()
        {
            Emitter.Position = WorldPosition;
            Emitter.Forward = Vector3.Transform(new Vector3(0, 0, -1), LocalToWorld);
            Emitter.Up = Vector3.Up;
        }
        /// <summary>
        /// the master update function for a powerup
        /// </summary>
        protected override void OnUpdate(GameTime gameTime)
        {
            // Audio follows the current transform every frame, even while setting up or dying.
            UpdateAudio();
            switch (State)
            {
                case States.Setup:
                    if (DoSetup(gameTime))
                    {
                        State = States.Active;
                    }
                    break;
                case States.Active:
                    DoActive(gameTime);
                    // A lifetime of zero or less is never counted down, so such an item stays
                    // active until it is killed explicitly.
                    if (LifeTime > TimeSpan.Zero)
                    {
                        LifeTime -= gameTime.ElapsedGameTime;
                        if (LifeTime <= TimeSpan.Zero)
                        {
                            LifeTime = TimeSpan.Zero;
                            // Only the host announces expiry; other peers wait for the consumed
                            // message rather than killing the item locally.
                            if (AvatarSnowballFightGame.Instance.CurrentNetworkSession.IsHost)
                            {
                                // Sent with consumed false so receivers play the expiry effect
                                // rather than treating it as picked up.
                                Network.Messages.ItemConsumedMessage.Send((LocalNetworkGamer)AvatarSnowballFightGame.Instance._player.Gamer, this,false);
                            }
                        }
                    }
                    break;
                case States.Die:
                    if (DoDie(gameTime))
                    {
                        // The item leaves the scene only when DoDie reports it has finished, which
                        // lets subclasses animate across several frames.
                        RemoveFromParent();
                    }
                    break;
            }

            base.OnUpdate(gameTime);
        }
        public virtual void OnCreated()
        {
            
        }
    }
}
