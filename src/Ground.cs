using DRARAVAN.Drawing;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Games.AvatarSnowballFight
{
    /// <summary>
    /// Opaque ground layer of the level, with wrapped anisotropic sampling like GroundAlpha.
    /// </summary>
    public class Ground : ModelEntity
    {
        public Ground(Model model)
            : base(model)
        {
            this.SamplerState = SamplerState.AnisotropicWrap;
        }
    }
}
