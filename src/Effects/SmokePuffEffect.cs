using System;
using DRARAVAN.Drawing.Particles;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Games.AvatarSnowballFight.Effects
{
    /// <summary>
    /// White poof where a player turns invisible or shows again: one short burst of about 50
    /// puffs that spread, grow and fade within a second.
    /// </summary>
    public class SmokePuffEffect : ParticleEffect
    {
        public SmokePuffEffect()
        {
            Texture = AvatarSnowballFightGame.Instance.Content.Load<Texture2D>("Puff");
            Gravity = new Vector3(0, 0, 0);
            EmmissionTime = TimeSpan.FromSeconds(0.1f);
            ColorMin = Color.LightGray;
            ColorMax = Color.White;
            HorizontalVelocityMin = 1f;
            HorizontalVelocityMax = 2f;
            VerticalVelocityMin = 0.5f;
            VerticalVelocityMax = 1.5f;
            ParticleLifeTime = TimeSpan.FromSeconds(1);
            ParticlesPerSecond = 500f;
            StartSizeMin = 0.3f;
            StartSizeMax = 0.5f;
            EndSizeMin = 1f;
            EndSizeMax = 1.5f;
            VelocityEnd = 0f;
            EmitterVelocitySensitivity = 0f;
            DieAfterEmmision = true;
            FadeOut = true;
        }
    }
}
