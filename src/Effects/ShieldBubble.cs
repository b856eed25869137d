/*
 * A see-through, slowly spinning shield bubble entity drawn from the game's shared shield model.
 * The constructor sets half transparency, alpha blending and alpha sorting. Each update then turns
 * the bubble a little further about the vertical axis.
 */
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
    public class ShieldBubble : ModelEntity
    {
        public ShieldBubble()
            : base(AvatarSnowballFightGame.Instance._shieldBubbleModel)
        {
            // Drawn in the shield draw-priority slot. AlphaSort is set so the translucent bubble
            // is ordered with the other blended geometry.
            DrawPriority = (int)AvatarSnowballFightGame.DrawPriorities.Shield;
            LocalScale = new Vector3(1f, 1f, 1f);
            AlphaSort = true;
            foreach (ModelMesh mesh in Model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    // The cast throws if any mesh effect is not a BasicEffect. The alpha is set on
                    // the model's own effects, so every entity drawing this model sees the 0.5.
                    BasicEffect basicEffect = (BasicEffect)effect;
                    basicEffect.Alpha = 0.5f;
                }
            }
            BlendState = BlendState.AlphaBlend;
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            // Spins at 3 radians per second: at 60 fps each frame adds about 0.05 rad,
            // pre-multiplied onto the current rotation.
            LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, ((float)gameTime.ElapsedGameTime.TotalSeconds * 3f)) * LocalRotation;
            base.OnUpdate(gameTime);
        }
    }
}
