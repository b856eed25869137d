/*
 * Sets up a particle effect that leaves a thin white trail. Particles are emitted at 800 per
 * second and live for 0.25 seconds, so about 200 are alive at once while the emitter runs. All
 * velocities and gravity are zero, so each particle stays where it was emitted. Particles start
 * 0.05 in size and shrink to zero over their life.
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

namespace DRARAVAN.Games.AvatarSnowballFight.Effects
{
    public class StreakEffect : ParticleEffect
    {
        public StreakEffect()
        {
            // Loaded through the game's content manager each time a StreakEffect is built.
            Texture = AvatarSnowballFightGame.Instance.Content.Load<Texture2D>("Puff");
            Gravity = new Vector3(0,0,0);
            EmmissionTime = TimeSpan.Zero;
            ColorMin = Color.White;
            ColorMax = Color.White;
            // The end size is zero, so every particle shrinks from 0.05 to nothing over its 0.25 s
            // life.
            EndSizeMax = 0f;
            EndSizeMin = 0f;
            HorizontalVelocityMax = 0f;
            HorizontalVelocityMin = 0f;
            ParticleLifeTime = TimeSpan.FromSeconds(0.25f);
            ParticlesPerSecond = 800f;
            StartSizeMin = 0.05f;
            StartSizeMax = 0.05f;
            VelocityEnd = 0.75f;
            VerticalVelocityMax = 0;
            VerticalVelocityMin = 0f;
            // At zero sensitivity the emitter's own movement adds no velocity to the particles.
            EmitterVelocitySensitivity = 0f;
            DieAfterEmmision = false;
        }
    }
}
