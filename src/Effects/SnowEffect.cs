/*
 * Sets up a snowflake particle effect: white, weightless flakes with small fixed sizes, one fixed
 * vertical velocity and no horizontal spread, emitted at 1000 per second with a 15-second life and
 * no fade-out.
 */
using System;
using DRARAVAN.Drawing.Particles;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Games.AvatarSnowballFight.Effects
{
    public class SnowEffect : ParticleEffect
    {
        public SnowEffect()
        {
            // The texture is loaded through the game singleton's content manager, so
            // AvatarSnowballFightGame.Instance must already exist when this constructor runs.
            Texture = AvatarSnowballFightGame.Instance.Content.Load<Texture2D>("SnowFlake");
            Gravity = new Vector3(0, 0, 0);
            EmmissionTime = TimeSpan.Zero;
            ColorMin = Color.White;
            ColorMax = Color.White;
            HorizontalVelocityMax = 0;
            HorizontalVelocityMin = 0;
            ParticleLifeTime = TimeSpan.FromSeconds(15);
            ParticlesPerSecond = 1000;
            StartSizeMin = .1f;
            EndSizeMin = .1f;
            StartSizeMax = .2f;
            EndSizeMax = .2f;
            VelocityEnd = 1f;
            VerticalVelocityMax = 1f;
            VerticalVelocityMin = 1f;
            EmitterVelocitySensitivity = 0;
            DieAfterEmmision = false;
            LifetimeVariation = 0;
            FadeOut = false;
        }
    }
}
