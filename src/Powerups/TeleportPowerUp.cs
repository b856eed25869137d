/*
 * A pickup that sends the player who takes it to a random spawn point. Only a full-game player can
 * take it, and any player is eligible. Each update spins the model about two axes while keeping
 * its height.
 */
using System;
using DRARAVAN.Collections;
using DRARAVAN.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRARAVAN.Drawing.Drawing2D;
using DRARAVAN;
using Microsoft.Xna.Framework.Storage;
using DRARAVAN.Drawing.Particles;
using DRARAVAN.Net.GamerServices;
using DRARAVAN.Net;
using DRARAVAN.Games.AvatarSnowballFight.Effects;
using DRARAVAN.Services;

namespace DRARAVAN.Games.AvatarSnowballFight.Powerups
{
    public class TeleportPowerUp : Powerup
    {
        Angle rotZ = new Angle();
        Angle rotY = new Angle();

        public override bool FullOnly
        {
            get { return true; }
        }

        public TeleportPowerUp(int id, TimeSpan lifeTime)
            : base(AvatarSnowballFightGame.Instance._powerUpModels[2], id, lifeTime)
        {
            BlendState = BlendState.AlphaBlend;
            RasterizerState = RasterizerState.CullNone;
            ModelEntity.LocalPosition = new Vector3(0, 1, 0);
            // Alpha test keeps only pixels with alpha above 128, so cut-out parts of the texture
            // are not drawn.
            ModelEntity.SetAlphaTest(128, CompareFunction.Greater);
        }

        public override void ApplyEffect(PlayerEntity player)
        {
            // Only the machine that owns the player moves it; other peers leave the player's
            // position alone.
            if (player.IsLocal)
            {
                AvatarSnowballFightGame.Instance.TeleportToRandomSpawn(player, true, false);
            }
        }

        protected override void OnUpdate(Microsoft.Xna.Framework.GameTime gameTime)
        {
            float y = ModelEntity.LocalPosition.Y;

            // One angle turns at -4 rad/s and the other at 1 rad/s. Normalize keeps both in range
            // as they build up.
            rotZ -= Angle.FromRadians((float)(gameTime.ElapsedGameTime.TotalSeconds * 4.0));
            rotZ.Normalize();

            rotY += Angle.FromRadians((float)gameTime.ElapsedGameTime.TotalSeconds * 1f);
            rotY.Normalize();
            // Turns about the down axis first, then applies the X-axis turn.
            ModelEntity.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.Down, (float)rotY.Radians) * Quaternion.CreateFromAxisAngle(Vector3.UnitX, (float)rotZ.Radians);
            Vector3 v3 = ModelEntity.LocalPosition;
            // Writes back the height read at the start of the update, so the model's Y stays as it
            // was at the start of the frame.
            v3.Y = y;
            ModelEntity.LocalPosition = v3;
            base.OnUpdate(gameTime);
        }

        public override bool Eligible(PlayerEntity player)
        {
            return true;
        }

        public override GameItemTypes ItemType
        {
            get { return GameItemTypes.PowerUpTeleport; }
        }

        public override string UIMessage
        {
            get
            {
                return "Teleported";
            }
        }
    }
}
