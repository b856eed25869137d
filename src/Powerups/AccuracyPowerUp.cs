using System;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Games.AvatarSnowballFight.Powerups
{
    /// <summary>
    /// When consumed, tightens the spread of the player's throws for a while
    /// </summary>
    public class AccuracyPowerUp : Powerup
    {
        public override bool FullOnly
        {
            get { return true; }
        }

        public AccuracyPowerUp(int id, TimeSpan lifeTime)
            : base(AvatarSnowballFightGame.Instance._powerUpModels[1], id, lifeTime)
        {
            ModelEntity.EnableDefaultLighting();
        }

        public override void ApplyEffect(PlayerEntity player)
        {
            player.GiveAccuracyPowerUp();
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            // Spins about the down axis at one radian per second, like the other power-ups.
            LocalRotation *= Quaternion.CreateFromAxisAngle(Vector3.Down, (float)gameTime.ElapsedGameTime.TotalSeconds);
            base.OnUpdate(gameTime);
        }

        public override bool Eligible(PlayerEntity player)
        {
            return !player.HasAccuracyPowerUp;
        }

        public override GameItemTypes ItemType
        {
            get { return GameItemTypes.PowerUpAccuracy; }
        }

        public override string UIMessage
        {
            get { return "Sharp Shooter"; }
        }
    }
}
