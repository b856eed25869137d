// Stand-in for XNA's GamerCollection<T>: a read-only list of gamers that the stand-ins fill.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerCollection<T> : ReadOnlyCollection<T>
        where T : Gamer
    {
        internal GamerCollection()
            : base(new List<T>())
        {
        }

        internal IList<T> List
        {
            get { return Items; }
        }
    }
}
