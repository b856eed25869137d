using System;
using DRARAVAN.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Games.AvatarSnowballFight.Effects
{
    /// <summary>
    /// Teleport shock wave: the praxis ring grows from its own size to five times that over half a
    /// second, then takes itself out of the scene.
    /// </summary>
    public class PraxisWave : ModelEntity
    {
        static readonly TimeSpan WaveTime = TimeSpan.FromSeconds(0.5);
        TimeSpan _time = TimeSpan.Zero;

        public PraxisWave()
            : base(AvatarSnowballFightGame.Instance._praxisModel)
        {
            DrawPriority = (int)AvatarSnowballFightGame.DrawPriorities.Effects;
            AlphaSort = true;
            BlendState = BlendState.Additive;
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            _time += gameTime.ElapsedGameTime;
            if (_time >= WaveTime)
            {
                RemoveFromParent();
            }
            else
            {
                float scale = 1f + 4f * (float)(_time.TotalSeconds / WaveTime.TotalSeconds);
                LocalScale = new Vector3(scale, scale, scale);
            }
            base.OnUpdate(gameTime);
        }
    }
}
