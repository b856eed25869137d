using System;
using DRARAVAN.Drawing.Particles;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Games.AvatarSnowballFight.Effects
{
    /// <summary>
    /// Snow dust kicked up at the feet while the speed power-up is moving the player. It emits for
    /// as long as the emitter is on.
    /// </summary>
    public class DustEffect : ParticleEffect
    {
        public DustEffect()
        {
            Texture = AvatarSnowballFightGame.Instance.Content.Load<Texture2D>("Puff");
            Gravity = new Vector3(0, 0, 0);
            EmmissionTime = TimeSpan.Zero;
            ColorMin = Color.LightGray;
            ColorMax = Color.White;
            HorizontalVelocityMin = 0f;
            HorizontalVelocityMax = 0.5f;
            VerticalVelocityMin = 0.2f;
            VerticalVelocityMax = 0.6f;
            ParticleLifeTime = TimeSpan.FromSeconds(0.75f);
            ParticlesPerSecond = 60f;
            StartSizeMin = 0.2f;
            StartSizeMax = 0.3f;
            EndSizeMin = 0.6f;
            EndSizeMax = 0.8f;
            VelocityEnd = 0.5f;
            EmitterVelocitySensitivity = 0f;
            DieAfterEmmision = false;
            FadeOut = true;
        }
    }
}
