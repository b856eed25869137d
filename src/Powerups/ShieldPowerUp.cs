/*
 * Power-up pickup that gives a player a shield. It uses the fourth entry of the game's power-up
 * model list, lit per pixel. It spins about the vertical axis every update. It can only be
 * collected by a player who has no shield yet, and collecting it calls GiveShieldPowerUp on that
 * player.
 */
using System;
using DRARAVAN.Drawing;
using DRARAVAN.Drawing.Particles;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Games.AvatarSnowballFight.Powerups
{
    public class ShieldPowerUp : Powerup
    {
        public override bool FullOnly
        {
            get { return true; }
        }

        public ShieldPowerUp(int id, TimeSpan lifeTime)
            : base(AvatarSnowballFightGame.Instance._powerUpModels[3], id, lifeTime)
        {
            this.ModelEntity.EnableDefaultLighting();
            this.ModelEntity.EnablePerPixelLighting();
        }

        public override void ApplyEffect(PlayerEntity player)
        {
            player.GiveShieldPowerUp();
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            // Adds one radian of spin per second of game time, scaled by the frame's elapsed time,
            // before the base update runs.
            LocalRotation *= Quaternion.CreateFromAxisAngle(Vector3.Down, (float)gameTime.ElapsedGameTime.TotalSeconds * 1f);
            base.OnUpdate(gameTime);
        }

        /// <summary>
        /// A player who already has the shield can't collect it again.
        /// </summary>
        public override bool Eligible(PlayerEntity player)
        {
            return !player.HasShieldPowerUp;
        }

        public override GameItemTypes ItemType
        {
            get { return GameItemTypes.PowerUpShield; }
        }

        public override string UIMessage
        {
            get
            {
                return "Sheild Powerup";
            }
        }
    }
}
