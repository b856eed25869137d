using System;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Games.AvatarSnowballFight.Powerups
{
    /// <summary>
    /// When consumed, makes the player's snowballs bounce for a while
    /// </summary>
    public class BouncePowerUp : Powerup
    {
        public override bool FullOnly
        {
            get { return true; }
        }

        public BouncePowerUp(int id, TimeSpan lifeTime)
            : base(AvatarSnowballFightGame.Instance._powerUpModels[5], id, lifeTime)
        {
            ModelEntity.EnableDefaultLighting();
        }

        public override void ApplyEffect(PlayerEntity player)
        {
            player.GiveBouncePowerUp();
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            // Spins about the down axis at one radian per second, like the other power-ups.
            LocalRotation *= Quaternion.CreateFromAxisAngle(Vector3.Down, (float)gameTime.ElapsedGameTime.TotalSeconds);
            base.OnUpdate(gameTime);
        }

        public override bool Eligible(PlayerEntity player)
        {
            return !player.HasBouncePowerUp;
        }

        public override GameItemTypes ItemType
        {
            get { return GameItemTypes.PowerUpBounce; }
        }

        public override string UIMessage
        {
            get { return "Bouncing Snowballs"; }
        }
    }
}
