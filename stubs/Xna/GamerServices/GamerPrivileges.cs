// Stand-in for XNA's GamerPrivileges: a local profile may play online and talk to everyone.
namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerPrivileges
    {
        internal GamerPrivileges()
        {
        }

        public bool AllowOnlineSessions
        {
            get { return true; }
        }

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
