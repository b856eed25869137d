// Stand-in for XNA's AvatarBone: the avatar skeleton's bones the engine's avatar stand-in attaches parts to.
namespace Microsoft.Xna.Framework.GamerServices
{
    public enum AvatarBone
    {
        Root,
        BackLower,
        HipLeft,
        HipRight,
        BackUpper,
        KneeLeft,
        KneeRight,
        CollarLeft,
        Neck,
        CollarRight,
        AnkleLeft,
        AnkleRight,
        ShoulderLeft,
        Head,
        ShoulderRight,
        BallLeft,
        BallRight,
        ElbowLeft,
        ElbowRight,
        WristLeft,
        WristRight,
        SpecialLeft,
        SpecialRight,
    }
}
