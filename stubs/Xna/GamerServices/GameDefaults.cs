// Stand-in for XNA's GameDefaults: a local profile keeps the default settings.
namespace Microsoft.Xna.Framework.GamerServices
{
    public class GameDefaults
    {
        internal GameDefaults()
        {
        }

        public bool InvertYAxis
        {
            get { return false; }
        }
    }
}
