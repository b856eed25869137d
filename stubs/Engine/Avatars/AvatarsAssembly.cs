// Stand-in for the in-house engine's avatar library (DRARAVAN.Avatars): its start-up hook.
namespace DRARAVAN.Avatars
{
    /// <summary>
    /// Called once at start-up. The avatar library has no network messages of its own, so there is
    /// nothing to register.
    /// </summary>
    public static class AvatarsAssembly
    {
        public static void Initalize()
        {
        }
    }
}
