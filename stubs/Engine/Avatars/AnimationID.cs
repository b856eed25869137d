// Stand-in for the in-house engine's avatar library (DRARAVAN.Avatars): the ids of the animations an avatar plays.
namespace DRARAVAN.Avatars
{
    /// <summary>
    /// Values below AvatarAnimationManager.SlotCount are slots of the manager's list (the list index
    /// the game builds in LoadAvatarAnimations: 0 Walk, 1 Run, 2 and 3 padding for the fast gaits,
    /// 4-8 strafes and throws, 9-14 padding). The others are the avatar's built-in animations.
    /// </summary>
    public enum AnimationID
    {
        Walking = 0,
        Running = 1,
        FastWalking = 2,
        FastRunning = 3,
        WaveArm = AvatarAnimationManager.SlotCount,
        GrenadeWait,
        GrenadeThrow,
        LowFive,
        CCLaugh,
        ActionAFramework,
        OK,
        Stunned,
        KO,
        Facepalm,
        Dead
    }
}
