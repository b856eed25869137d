// Stand-in for the in-house engine's screen presets (DRARAVAN).
namespace DRARAVAN
{
    /// <summary>Back buffer presets; X360 is 1280x720.</summary>
    public enum ScreenModes
    {
        X360,
    }
}
