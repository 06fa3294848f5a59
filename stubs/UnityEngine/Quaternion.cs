// Stand-in for the Unity engine's Quaternion (rotations of transforms).
using System;

namespace UnityEngine {
    /// <summary>
    /// Rotations as quaternions composed by Hamilton product; the inverse is the conjugate, which
    /// undoes a rotation only while the quaternion keeps unit length.
    /// </summary>
    public struct Quaternion {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w) {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        /// <summary>Degrees about z, then x, then y, as the engine applies them.</summary>
        public static Quaternion Euler(float x, float y, float z) {
            return Axis(0f, 1f, 0f, y) * Axis(1f, 0f, 0f, x) * Axis(0f, 0f, 1f, z);
        }

        static Quaternion Axis(float ax, float ay, float az, float degrees) {
            double half = degrees * Math.PI / 360.0;
            float s = (float)Math.Sin(half);
            return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(half));
        }

        /// <summary>Degrees of the rotation between the two.</summary>
        public static float Angle(Quaternion a, Quaternion b) {
            float dot = Math.Min(Math.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w), 1f);
            return (float)(Math.Acos(dot) * 2.0 * 180.0 / Math.PI);
        }

        internal Quaternion inverse {
            get { return new Quaternion(-x, -y, -z, w); }
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v) {
            Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0f) * q.inverse;
            return new Vector3(r.x, r.y, r.z);
        }
    }
}
