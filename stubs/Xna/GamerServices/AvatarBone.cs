// Stand-in for XNA's AvatarBone: the avatar skeleton's bones the engine's avatar stand-in attaches parts to.
namespace Microsoft.Xna.Framework.GamerServices
{
    public enum AvatarBone
    {
        Head,
        WristLeft,
        WristRight,
        SpecialRight,
    }
}
