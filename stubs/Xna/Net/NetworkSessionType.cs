// Stand-in for XNA's session enums: NetworkSessionType and NetworkSessionEndReason.
namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        SystemLink,
        PlayerMatch,
    }

    public enum NetworkSessionEndReason
    {
        HostEndedSession,
    }
}
