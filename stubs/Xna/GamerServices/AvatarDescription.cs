// Stand-in for XNA's AvatarDescription: an opaque block of bytes (random or received) that round-trips; only the height is read from it.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class AvatarDescription
    {
        private const int DescriptionSize = 1021;
        private static readonly Random _random = new Random();

        private readonly byte[] _description;

        public AvatarDescription(byte[] data)
        {
            _description = (byte[])data.Clone();
        }

        public byte[] Description
        {
            get { return (byte[])_description.Clone(); }
        }

        /// <summary>
        /// Metres, 1.6 to 1.9, from the first byte (1.75 for an empty description).
        /// </summary>
        public float Height
        {
            get { return _description.Length == 0 ? 1.75f : 1.6f + _description[0] / 255f * 0.3f; }
        }

        public static AvatarDescription CreateRandom()
        {
            byte[] data = new byte[DescriptionSize];
            _random.NextBytes(data);
            return new AvatarDescription(data);
        }
    }
}
