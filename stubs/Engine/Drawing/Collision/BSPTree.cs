// Stand-in for the in-house engine's level collision (DRARAVAN.Drawing.Collision): a plain list of the level's triangles, no partitioning.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Drawing.Collision
{
    public class BSPTree
    {
        /// <summary>
        /// Contacts count within this margin (world units), so a body landing at speed is caught
        /// before it sinks deep into the floor.
        /// </summary>
        private const float ContactMargin = 0.05f;

        private Triangle3D[] _triangles;

        public BSPTree()
            : this(new Triangle3D[0])
        {
        }

        public BSPTree(IEnumerable<Triangle3D> triangles)
        {
            _triangles = triangles.ToArray();
        }

        public struct ContactPoint
        {
            /// <summary>
            /// Unit direction from the surface towards the body, the way out of the contact.
            /// </summary>
            public Vector3 PenetrationDirection;
        }

        /// <summary>
        /// The ray parameter of the nearest hit (Position + Direction * t), or null.
        /// </summary>
        public float? CollidesWith(Ray ray)
        {
            Triangle3D hit = default(Triangle3D);
            return Cast(ray.Position, ray.Direction, float.MaxValue, ref hit);
        }

        public float? CollidesWith(Ray ray, ref Triangle3D hit)
        {
            return Cast(ray.Position, ray.Direction, float.MaxValue, ref hit);
        }

        /// <summary>
        /// The segment parameter (0 to 1) of the nearest hit, or null.
        /// </summary>
        public float? CollidesWith(LineF3D line, ref Triangle3D hit)
        {
            return Cast(line.Start, line.End - line.Start, 1, ref hit);
        }

        private float? Cast(Vector3 origin, Vector3 direction, float maxT, ref Triangle3D hit)
        {
            float? nearest = null;
            foreach (Triangle3D tri in _triangles)
            {
                // Moller-Trumbore, both faces.
                Vector3 e1 = tri.B - tri.A;
                Vector3 e2 = tri.C - tri.A;
                Vector3 p = Vector3.Cross(direction, e2);
                float det = Vector3.Dot(e1, p);
                if (Math.Abs(det) < 1e-12f)
                {
                    continue;
                }
                Vector3 s = origin - tri.A;
                float u = Vector3.Dot(s, p) / det;
                Vector3 q = Vector3.Cross(s, e1);
                float v = Vector3.Dot(direction, q) / det;
                float t = Vector3.Dot(e2, q) / det;
                if (u >= 0 && v >= 0 && u + v <= 1 && t >= 0 && t <= maxT && (nearest == null || t < nearest))
                {
                    nearest = t;
                    hit = tri;
                }
            }
            return nearest;
        }

        /// <summary>
        /// Clears contacts, then adds one for each triangle the ellipsoid touches.
        /// </summary>
        public void FindCollisions(Ellipsoid ellipsoid, List<ContactPoint> contacts)
        {
            contacts.Clear();
            Quaternion toLocal = Quaternion.Inverse(ellipsoid.Orientation);
            foreach (Triangle3D tri in _triangles)
            {
                // In the ellipsoid's own space it is the unit sphere at the origin.
                Vector3 closest = ClosestToOrigin(ToUnit(tri.A, ellipsoid, toLocal),
                    ToUnit(tri.B, ellipsoid, toLocal), ToUnit(tri.C, ellipsoid, toLocal));
                float distance = closest.Length();
                Vector3 normal;
                if (distance < 1e-6f)
                {
                    normal = tri.GetPlane().Normal;
                }
                else
                {
                    Vector3 outward = -closest / distance;
                    if ((distance - 1) * (outward * ellipsoid.Radii).Length() > ContactMargin)
                    {
                        continue;
                    }
                    normal = Vector3.Transform(outward / ellipsoid.Radii, ellipsoid.Orientation);
                }
                normal.Normalize();
                contacts.Add(new ContactPoint { PenetrationDirection = normal });
            }
        }

        private static Vector3 ToUnit(Vector3 point, Ellipsoid ellipsoid, Quaternion toLocal)
        {
            return Vector3.Transform(point - ellipsoid.Center, toLocal) / ellipsoid.Radii;
        }

        /// <summary>
        /// The triangle's point nearest the origin (Ericson, Real-Time Collision Detection 5.1.5).
        /// </summary>
        private static Vector3 ClosestToOrigin(Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a;
            Vector3 ac = c - a;
            Vector3 ap = -a;
            float d1 = Vector3.Dot(ab, ap);
            float d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0 && d2 <= 0)
            {
                return a;
            }
            Vector3 bp = -b;
            float d3 = Vector3.Dot(ab, bp);
            float d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0 && d4 <= d3)
            {
                return b;
            }
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0 && d1 >= 0 && d3 <= 0)
            {
                return a + ab * (d1 / (d1 - d3));
            }
            Vector3 cp = -c;
            float d5 = Vector3.Dot(ab, cp);
            float d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0 && d5 <= d6)
            {
                return c;
            }
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0 && d2 >= 0 && d6 <= 0)
            {
                return a + ac * (d2 / (d2 - d6));
            }
            float va = d3 * d6 - d5 * d4;
            if (va <= 0 && d4 - d3 >= 0 && d5 - d6 >= 0)
            {
                return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            }
            float denom = 1 / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }
    }
}
