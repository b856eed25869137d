// Stand-in for the in-house engine's geometry (DRARAVAN.Drawing): a line segment, with points at parameter 0 (Start) to 1 (End).
using System;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Drawing
{
    /// <summary>
    /// A segment from Start (t = 0) to End (t = 1); Intersects joins the t ranges, each solved as a
    /// quadratic, where a point lies within the radius of either axis end point or of the axis
    /// between them, clamps the result to the segment and counts its ends inside it.
    /// </summary>
    public struct LineF3D
    {
        public LineF3D(Vector3 start, Vector3 end)
        {
            Start = start;
            End = end;
        }

        public Vector3 Start { get; private set; }
        public Vector3 End { get; private set; }

        public Vector3 GetValue(float t)
        {
            return Start + (End - Start) * t;
        }

        /// <summary>
        /// Where the segment is inside the capsule: t0 and t1 bound that part (clamped to the
        /// segment, null when it misses). Returns how many times the segment crosses the surface.
        /// </summary>
        public int Intersects(Capsule capsule, out float? t0, out float? t1)
        {
            Vector3 a = capsule.Axis.Start;
            Vector3 u = capsule.Axis.End - a;
            float length = u.Length();
            float r = capsule.Radius;
            Vector3 d = End - Start;
            Vector3 m = Start - a;
            float tIn = float.PositiveInfinity;
            float tOut = float.NegativeInfinity;
            Union(Quadratic(m, d, r), ref tIn, ref tOut);
            Union(Quadratic(Start - capsule.Axis.End, d, r), ref tIn, ref tOut);
            if (length > 0)
            {
                u /= length;
                Vector2 body = Quadratic(m - Vector3.Dot(m, u) * u, d - Vector3.Dot(d, u) * u, r);
                float mu = Vector3.Dot(m, u);
                float du = Vector3.Dot(d, u);
                Vector2 slab = Math.Abs(du) < 1e-9f
                    ? (mu >= 0 && mu <= length ? new Vector2(float.NegativeInfinity, float.PositiveInfinity) : Empty)
                    : new Vector2(Math.Min(-mu / du, (length - mu) / du), Math.Max(-mu / du, (length - mu) / du));
                Union(new Vector2(Math.Max(body.X, slab.X), Math.Min(body.Y, slab.Y)), ref tIn, ref tOut);
            }
            if (tIn > tOut || tOut < 0 || tIn > 1)
            {
                t0 = null;
                t1 = null;
                return 0;
            }
            t0 = Math.Max(tIn, 0);
            t1 = Math.Min(tOut, 1);
            return (tIn >= 0 ? 1 : 0) + (tOut <= 1 ? 1 : 0);
        }

        private static readonly Vector2 Empty = new Vector2(float.PositiveInfinity, float.NegativeInfinity);

        /// <summary>
        /// The t range where |m + t d| is at most r.
        /// </summary>
        private static Vector2 Quadratic(Vector3 m, Vector3 d, float r)
        {
            float a = d.LengthSquared();
            float b = 2 * Vector3.Dot(m, d);
            float c = m.LengthSquared() - r * r;
            if (a < 1e-12f)
            {
                return c <= 0 ? new Vector2(float.NegativeInfinity, float.PositiveInfinity) : Empty;
            }
            float disc = b * b - 4 * a * c;
            if (disc < 0)
            {
                return Empty;
            }
            float root = (float)Math.Sqrt(disc);
            return new Vector2((-b - root) / (2 * a), (-b + root) / (2 * a));
        }

        private static void Union(Vector2 range, ref float tIn, ref float tOut)
        {
            if (range.X <= range.Y)
            {
                tIn = Math.Min(tIn, range.X);
                tOut = Math.Max(tOut, range.Y);
            }
        }
    }
}
