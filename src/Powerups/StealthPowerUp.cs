using System;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Games.AvatarSnowballFight.Powerups
{
    /// <summary>
    /// When consumed, makes the player invisible for a while
    /// </summary>
    public class StealthPowerUp : Powerup
    {
        public override bool FullOnly
        {
            get { return true; }
        }

        public StealthPowerUp(int id, TimeSpan lifeTime)
            : base(AvatarSnowballFightGame.Instance._powerUpModels[4], id, lifeTime)
        {
            ModelEntity.EnableDefaultLighting();
        }

        public override void ApplyEffect(PlayerEntity player)
        {
            // A poof marks where the player vanishes; PlayerEntity plays another when it ends.
            player.PlayStealthEffect(AvatarSnowballFightGame.Instance._environment);
            player.GiveStealthPowerUp();
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            // Spins about the down axis at one radian per second, like the other power-ups.
            LocalRotation *= Quaternion.CreateFromAxisAngle(Vector3.Down, (float)gameTime.ElapsedGameTime.TotalSeconds);
            base.OnUpdate(gameTime);
        }

        public override bool Eligible(PlayerEntity player)
        {
            return !player.HasStealthPowerUp;
        }

        public override GameItemTypes ItemType
        {
            get { return GameItemTypes.PowerUpStealth; }
        }

        public override string UIMessage
        {
            get { return "Stealth"; }
        }
    }
}
