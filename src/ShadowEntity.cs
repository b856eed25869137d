using DRARAVAN.Drawing;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Games.AvatarSnowballFight
{
    /// <summary>
    /// Blob shadow under a player or item; Environment places and pools them.
    /// </summary>
    public class ShadowEntity : ModelEntity
    {
        public ShadowEntity()
            : base(AvatarSnowballFightGame.Instance._shadowModel)
        {
            BlendState = BlendState.AlphaBlend;
        }
    }
}
