// Stand-in for the Unity engine's Vector3.
using System;

namespace UnityEngine {
    public struct Vector3 {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
        public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
        public static Vector3 down { get { return new Vector3(0f, -1f, 0f); } }
        public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
        public static Vector3 left { get { return new Vector3(-1f, 0f, 0f); } }
        public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }

        public float sqrMagnitude { get { return x * x + y * y + z * z; } }
        public float magnitude { get { return (float)Math.Sqrt(sqrMagnitude); } }

        public Vector3 normalized {
            get {
                float m = magnitude;
                return m > 1e-5f ? this * (1f / m) : zero;
            }
        }

        /// <summary>Degrees between the two directions.</summary>
        public static float Angle(Vector3 from, Vector3 to) {
            float d = from.magnitude * to.magnitude;
            if (d < 1e-10f) return 0f;
            double cos = Math.Clamp((from.x * to.x + from.y * to.y + from.z * to.z) / d, -1f, 1f);
            return (float)(Math.Acos(cos) * 180.0 / Math.PI);
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) {
            t = Math.Clamp(t, 0f, 1f);
            return a + (b - a) * t;
        }

        public static Vector3 Scale(Vector3 a, Vector3 b) {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }

        public override string ToString() {
            // Prints each component at full float precision, unlike Unity, which rounds them to a
            // few decimals.
            return "(" + x + ", " + y + ", " + z + ")";
        }
    }
}
