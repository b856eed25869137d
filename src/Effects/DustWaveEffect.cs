using System;
using DRARAVAN.Drawing.Particles;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Games.AvatarSnowballFight.Effects
{
    /// <summary>
    /// Ring of snow dust thrown out along the ground by a teleport: one short burst of fast, low
    /// puffs that slow down and fade within three quarters of a second.
    /// </summary>
    public class DustWaveEffect : ParticleEffect
    {
        public DustWaveEffect()
        {
            Texture = AvatarSnowballFightGame.Instance.Content.Load<Texture2D>("Puff");
            Gravity = new Vector3(0, 0, 0);
            EmmissionTime = TimeSpan.FromSeconds(0.1f);
            ColorMin = Color.LightGray;
            ColorMax = Color.White;
            HorizontalVelocityMin = 4f;
            HorizontalVelocityMax = 6f;
            VerticalVelocityMin = 0f;
            VerticalVelocityMax = 0.2f;
            ParticleLifeTime = TimeSpan.FromSeconds(0.75f);
            ParticlesPerSecond = 1000f;
            StartSizeMin = 0.3f;
            StartSizeMax = 0.4f;
            EndSizeMin = 0.8f;
            EndSizeMax = 1f;
            VelocityEnd = 0.1f;
            EmitterVelocitySensitivity = 0f;
            DieAfterEmmision = true;
            FadeOut = true;
        }
    }
}
