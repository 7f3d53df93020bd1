// Part of the stand-in of the Unity engine: rotations.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Implements rotations as plain quaternion maths: Euler composes three AngleAxis turns with
    /// the Hamilton product. LookRotation builds a right, up and forward basis and converts that
    /// matrix to a quaternion by its trace or largest diagonal term. Multiplying by a vector uses
    /// the two-cross-product form of rotating by the quaternion.
    /// </summary>
    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        // Degrees; the engine turns about z first, then x, then y.
        public static Quaternion Euler(float x, float y, float z)
        {
            return AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
        }

        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            float length = forward.Length();
            if (length == 0f)
            {
                return identity;
            }
            Vector3 f = forward * (1f / length);
            Vector3 r = Cross(upwards, f);
            if (r.Length() == 0f)
            {
                r = Cross(Math.Abs(f.x) < 0.9f ? Vector3.right : Vector3.up, f);
            }
            r = r * (1f / r.Length());
            Vector3 u = Cross(f, r);
            float trace = r.x + u.y + f.z;
            if (trace > 0f)
            {
                float s = (float)Math.Sqrt(trace + 1f) * 2f;
                return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, 0.25f * s);
            }
            if (r.x > u.y && r.x > f.z)
            {
                float s = (float)Math.Sqrt(1f + r.x - u.y - f.z) * 2f;
                return new Quaternion(0.25f * s, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
            }
            if (u.y > f.z)
            {
                float s = (float)Math.Sqrt(1f + u.y - r.x - f.z) * 2f;
                return new Quaternion((u.x + r.y) / s, 0.25f * s, (f.y + u.z) / s, (f.x - r.z) / s);
            }
            float t = (float)Math.Sqrt(1f + f.z - r.x - u.y) * 2f;
            return new Quaternion((f.x + r.z) / t, (f.y + u.z) / t, 0.25f * t, (r.y - u.x) / t);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 axis = new Vector3(q.x, q.y, q.z);
            Vector3 t = Cross(axis, v) * 2f;
            return v + t * q.w + Cross(axis, t);
        }

        public override string ToString()
        {
            return "(" + Vector3.F1(x) + ", " + Vector3.F1(y) + ", " + Vector3.F1(z) + ", " + Vector3.F1(w) + ")";
        }

        internal static Quaternion AngleAxis(float degrees, Vector3 axis)
        {
            float length = axis.Length();
            if (length == 0f)
            {
                return identity;
            }
            double half = degrees * Math.PI / 360.0;
            float s = (float)Math.Sin(half) / length;
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
        }

        internal static Quaternion Inverse(Quaternion q)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            if (n == 0f)
            {
                return identity;
            }
            return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
        }

        private static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }
    }
}
