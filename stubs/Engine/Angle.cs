// Stand-in for the in-house engine's angle type (DRARAVAN.Angle): an angle kept in radians.
using System;
using Microsoft.Xna.Framework;

namespace DRARAVAN
{
    public struct Angle
    {
        private float _radians;

        public float Radians
        {
            get { return _radians; }
        }

        public static Angle FromRadians(float radians)
        {
            Angle angle = new Angle();
            angle._radians = radians;
            return angle;
        }

        public static Angle FromDegrees(float degrees)
        {
            return FromRadians(MathHelper.ToRadians(degrees));
        }

        public static Angle Lerp(Angle from, Angle to, float amount)
        {
            return FromRadians(MathHelper.Lerp(from._radians, to._radians, amount));
        }

        /// <summary>
        /// Wraps the angle into one turn, [0, 2 pi).
        /// </summary>
        public void Normalize()
        {
            _radians = (float)(_radians - MathHelper.TwoPi * Math.Floor(_radians / MathHelper.TwoPi));
        }

        public static Angle operator +(Angle a, Angle b)
        {
            return FromRadians(a._radians + b._radians);
        }

        public static Angle operator -(Angle a, Angle b)
        {
            return FromRadians(a._radians - b._radians);
        }
    }
}
