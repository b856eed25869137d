// Stand-in for XNA's NetworkSessionProperties: eight optional integers describing a session.
namespace Microsoft.Xna.Framework.Net
{
    public class NetworkSessionProperties
    {
        private readonly int?[] _values = new int?[8];

        public int? this[int index]
        {
            get { return _values[index]; }
            set { _values[index] = value; }
        }
    }
}
