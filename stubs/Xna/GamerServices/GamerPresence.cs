// Stand-in for XNA's GamerPresence: the presence is kept; nobody sees it.
namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerPresence
    {
        internal GamerPresence()
        {
        }

        public GamerPresenceMode PresenceMode { get; set; }
    }

    public enum GamerPresenceMode
    {
        OnlineVersus,
    }
}
