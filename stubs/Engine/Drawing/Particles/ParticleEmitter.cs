// Stand-in for the in-house engine's particles (DRARAVAN.Drawing.Particles): an emitter entity that keeps its emission state and draws nothing.
using System;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Drawing.Particles
{
    public class ParticleEmitter : Entity
    {
        private TimeSpan _emitted;
        private TimeSpan _sinceEmission;

        public ParticleEmitter(ParticleEffect effect)
        {
            Effect = effect;
        }

        public ParticleEffect Effect { get; private set; }
        public bool Emitting { get; set; }
        public Vector3 EmitterSize { get; set; }

        private bool IsBurst
        {
            get { return Effect.EmmissionTime > TimeSpan.Zero; }
        }

        /// <summary>
        /// Starts over: nothing emitted yet and no particles alive.
        /// </summary>
        public void Reset()
        {
            _emitted = TimeSpan.Zero;
            _sinceEmission = Effect.ParticleLifeTime;
        }

        /// <summary>
        /// Where the next particles start from, so no trail is drawn from the old place. No
        /// particles are simulated here, so there is no trail to cut.
        /// </summary>
        public void SetInitalPosition(Vector3 position)
        {
        }

        /// <summary>
        /// Runs the effect on by the given time at once.
        /// </summary>
        public void AdvanceEffect(TimeSpan time)
        {
            if (Emitting)
            {
                _emitted += time;
                _sinceEmission = TimeSpan.Zero;
                if (IsBurst && _emitted >= Effect.EmmissionTime)
                {
                    Emitting = false;
                }
            }
            else
            {
                _sinceEmission += time;
            }
        }

        /// <summary>
        /// A burst leaves its parent once it has emitted for its time and its last particles have died.
        /// </summary>
        protected override void OnUpdate(GameTime gameTime)
        {
            AdvanceEffect(gameTime.ElapsedGameTime);
            if (IsBurst && _emitted >= Effect.EmmissionTime && _sinceEmission >= Effect.ParticleLifeTime)
            {
                RemoveFromParent();
            }
            base.OnUpdate(gameTime);
        }
    }
}
