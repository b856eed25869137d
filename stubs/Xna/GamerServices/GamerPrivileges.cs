// Stand-in for XNA's GamerPrivileges: a local profile may play online (unless a test takes that away) and talk to everyone.
namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerPrivileges
    {
        internal GamerPrivileges()
        {
            AllowOnlineSessions = true;
        }

        public bool AllowOnlineSessions { get; set; }

        public GamerPrivilegeSetting AllowCommunication
        {
            get { return GamerPrivilegeSetting.Everyone; }
        }
    }

    public enum GamerPrivilegeSetting
    {
        Blocked,
        Everyone,
    }
}
