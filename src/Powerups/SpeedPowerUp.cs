/*
 * Defines the speed powerup. It is marked full-only and uses the first cached powerup model. It
 * spins about the down axis at one radian per second, can be picked up only by a player without
 * speed, and passes its effect to the player's GiveSpeedPowerUp.
 */
using System;
using DRARAVAN.Drawing;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Games.AvatarSnowballFight.Powerups
{
    /// <summary>
    /// When consumed, makes the player move very quickly
    /// </summary>
    public class SpeedPowerUp : Powerup
    {
        public override bool FullOnly
        {
            get { return true; }
        }
        public SpeedPowerUp(int id, TimeSpan lifeTime) : 
            base(AvatarSnowballFightGame.Instance._powerUpModels[0],id, lifeTime)
        {
            ModelEntity.EnableDefaultLighting();
        }


        public override void ApplyEffect(PlayerEntity player)
        {
            player.GiveSpeedPowerUp();
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            // The turn is scaled by elapsed seconds, so the spin rate does not depend on frame
            // rate. At 60 fps each frame turns about 0.0167 radians.
            LocalRotation = LocalRotation * Quaternion.CreateFromAxisAngle(Vector3.Down, 
                (float)(gameTime.ElapsedGameTime.TotalSeconds * 1));
            // The base update runs the setup, active and die states, including the lifetime
            // countdown.
            base.OnUpdate(gameTime);
        }

        public override bool Eligible(PlayerEntity player)
        {
            return !player.HasSpeedPowerUp;
        }
        public override GameItemTypes ItemType
        {
            get { return GameItemTypes.PowerUpSpeed; }
        }
        public override string UIMessage
        {
            get { return "Hyper-Speed"; }
        }
    }
}
