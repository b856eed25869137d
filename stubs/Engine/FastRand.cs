// Stand-in for the in-house engine's seeded generator (DRARAVAN.FastRand): xorshift32, so one seed gives one sequence on every machine.
namespace DRARAVAN
{
    public class FastRand
    {
        private uint _state = 2463534242;

        public int Seed
        {
            set { _state = value == 0 ? 2463534242 : (uint)value; }
        }

        private uint Next()
        {
            _state ^= _state << 13;
            _state ^= _state >> 17;
            _state ^= _state << 5;
            return _state;
        }

        /// <summary>
        /// A value in [min, max), from the top 24 bits of the next number.
        /// </summary>
        public float GetNextValue(float min, float max)
        {
            return min + (max - min) * ((Next() >> 8) / 16777216f);
        }
    }
}
