// Stand-in for XNA's NetworkSessionJoinException: thrown when a session cannot be joined.
using System;

namespace Microsoft.Xna.Framework.Net
{
    public class NetworkSessionJoinException : Exception
    {
        public NetworkSessionJoinException(string message)
            : base(message)
        {
        }
    }
}
