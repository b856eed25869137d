using System;
using System.Collections.Generic;
using DRARAVAN.Drawing;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Games.AvatarSnowballFight
{
    public enum GameItemTypes
    {
        PowerUpSpeed,
        PowerUpAccuracy,
        PowerUpShield,
        PowerUpTeleport,
        PowerUpStealth,
        PowerUpBounce,
        DummyAvatar
    }
    /// <summary>
    /// A basic powerup
    /// </summary>
    public abstract class Powerup : GameItemEntity
    {
        public abstract string UIMessage { get;}
        /// <summary>
        /// The radius that the powerup can be touched/hit in
        /// </summary>
        private const float PowerUpRadius = 0.5f;
        /// <summary>
        /// The squared radius that the item can be hit it
        /// </summary>
        private const float PowerUpRadiusSq = PowerUpRadius * PowerUpRadius;
        
        /// <summary>
        /// Creates a speicifc powerup based on its type
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static Powerup Create(GameItemTypes type, int id, TimeSpan span)
        {
            // Reuses a pooled item of the same type that is not in the scene, so repeated spawns
            // don't allocate new models.
            for (int i = 0; i < _activeItems.Count; i++)
            {
                Powerup p = _activeItems[i];
                if (p.ItemType == type && p.Parent == null)
                {
                    // A reused item takes the new id and lifetime, so its old id no longer refers
                    // to it.
                    p.Reset(id, span);
                    return _activeItems[i];
                }
            }
            switch (type)
            {
                case GameItemTypes.PowerUpAccuracy:
                    return new Powerups.AccuracyPowerUp(id, span);
                case GameItemTypes.PowerUpShield:
                    return new Powerups.ShieldPowerUp(id, span);
                case GameItemTypes.PowerUpSpeed:
                    return new Powerups.SpeedPowerUp(id, span);
                case GameItemTypes.PowerUpStealth:
                    return new Powerups.StealthPowerUp(id, span);
                case GameItemTypes.PowerUpTeleport:
                    return new Powerups.TeleportPowerUp(id, span);
                case GameItemTypes.PowerUpBounce:
                    return new Powerups.BouncePowerUp(id, span);
                default:
                    // Reached only for a value outside the enum.
                    throw new Exception("Bad Type");
            }
        }

        public override bool Shootable
        {
            get { return false; }
        }
        public override bool Touchable
        {
            get { return true; }
        }
        public override float RadiusSquared
        {
            get { return PowerUpRadiusSq; }
        }
        /// <summary>
        /// Creates a random powerup
        /// </summary>
        /// <returns></returns>
        public static Powerup CreateRandom(Random rand)
        {
            // The id is taken before the pool lookup, so a reused item gets a fresh id too.
            int id = GetItemID();
            // Lifetime is 12 seconds plus up to 20 more, in the range 12 to 32 seconds.
            TimeSpan span = TimeSpan.FromSeconds(12 + rand.NextDouble() * 20);
            // Each of the six types is equally likely; the cases must be kept in step with
            // GameItemTypes.
            switch (rand.Next(6))
            {
                case 0:
                    return Create(GameItemTypes.PowerUpSpeed,id, span);
                case 1:
                    return Create(GameItemTypes.PowerUpAccuracy, id, span);
                case 2:
                    return Create(GameItemTypes.PowerUpTeleport, id, span);
                case 3:
                    return Create(GameItemTypes.PowerUpShield, id, span);
                case 4:
                    return Create(GameItemTypes.PowerUpStealth, id, span);
                case 5:
                    return Create(GameItemTypes.PowerUpBounce, id, span);
                default:
                    throw new Exception();
            }
        }

        public override void Reset(int id, TimeSpan lifeTime)
        {
            // Reset sets half a second, matching the 0.5 divisor in DoDie, as a new item does.
            _dieTime = TimeSpan.FromSeconds(.5);
            base.Reset(id, lifeTime);
        }
        TimeSpan _dieTime = TimeSpan.FromSeconds(.5);
        /// <summary>
        /// Handles the death effect
        /// </summary>
        /// <param name="gameTime"></param>
        /// <returns></returns>
        protected override bool DoDie(GameTime gameTime)
        {
            // A consumed item vanishes at once; only expiring items shrink.
            if (Consumed)
            {
                return true;
            }
            //handle a size effect
            _dieTime -= gameTime.ElapsedGameTime;
            if (_dieTime <= TimeSpan.Zero)
            {
                return true;
            }
            // Scale falls linearly with the remaining die time, for example 0.25 seconds left
            // gives a scale of 0.5.
            float scale = (float)_dieTime.TotalSeconds / .5f;
            LocalScale = new Vector3(scale, scale, scale);
            return false;
        }
        /// <summary>
        /// Keeps track of all powerups to ensure no duplacte for ids
        /// </summary>
        static List<Powerup> _activeItems = new List<Powerup>(100);
        /// <summary>
        /// Builds a new powerup
        /// </summary>
        /// <param name="model"></param>
        /// <param name="id"></param>
        /// <param name="lifeTime"></param>
        protected Powerup(Model model, int id, TimeSpan lifeTime) : 
            base(model, id, lifeTime)
        {
            // Every constructed powerup is registered here and never removed, so the pool only
            // grows.
            _activeItems.Add(this);
        }
    }
}
