// Stand-in for the in-house engine's particles (DRARAVAN.Drawing.Particles): the settings of a particle effect, a template for emitters.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing.Particles
{
    public class ParticleEffect
    {
        public Texture2D Texture { get; set; }
        public Vector3 Gravity { get; set; }

        /// <summary>
        /// How long an emitter emits; zero means without end.
        /// </summary>
        public TimeSpan EmmissionTime { get; set; }
        public TimeSpan ParticleLifeTime { get; set; }
        public Color ColorMin { get; set; }
        public Color ColorMax { get; set; }
        public float HorizontalVelocityMin { get; set; }
        public float HorizontalVelocityMax { get; set; }
        public float VerticalVelocityMin { get; set; }
        public float VerticalVelocityMax { get; set; }
        public float ParticlesPerSecond { get; set; }
        public float StartSizeMin { get; set; }
        public float StartSizeMax { get; set; }
        public float EndSizeMin { get; set; }
        public float EndSizeMax { get; set; }
        public float VelocityEnd { get; set; }
        public float EmitterVelocitySensitivity { get; set; }
        public float LifetimeVariation { get; set; }
        public bool DieAfterEmmision { get; set; }
        public bool FadeOut { get; set; }

        public ParticleEmitter CreateEmitter(TASGame game)
        {
            return new ParticleEmitter(this);
        }
    }
}
