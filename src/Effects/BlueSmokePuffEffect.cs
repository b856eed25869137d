using System;
using DRARAVAN.Drawing.Particles;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Games.AvatarSnowballFight.Effects
{
    /// <summary>
    /// Blue column of smoke left where a player teleports from: one short burst of about 50 puffs
    /// that rise and fade within a second and a half.
    /// </summary>
    public class BlueSmokePuffEffect : ParticleEffect
    {
        public BlueSmokePuffEffect()
        {
            Texture = AvatarSnowballFightGame.Instance.Content.Load<Texture2D>("Puff");
            Gravity = new Vector3(0, 0, 0);
            EmmissionTime = TimeSpan.FromSeconds(0.1f);
            ColorMin = new Color(0, 64, 255);
            ColorMax = new Color(128, 192, 255);
            HorizontalVelocityMin = 0.2f;
            HorizontalVelocityMax = 0.5f;
            VerticalVelocityMin = 1f;
            VerticalVelocityMax = 3f;
            ParticleLifeTime = TimeSpan.FromSeconds(1.5f);
            ParticlesPerSecond = 500f;
            StartSizeMin = 0.3f;
            StartSizeMax = 0.5f;
            EndSizeMin = 0.8f;
            EndSizeMax = 1.2f;
            VelocityEnd = 0.2f;
            EmitterVelocitySensitivity = 0f;
            DieAfterEmmision = true;
            FadeOut = true;
        }
    }
}
