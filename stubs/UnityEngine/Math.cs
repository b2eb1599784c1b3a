// Stand-in for the Unity engine, not Unity itself: the vector and rotation arithmetic that the scripts use,
// handed on to System.Numerics.
using System;
using N = System.Numerics;

namespace UnityEngine
{
    /// <summary>
    /// As a record, == compares exactly here, while Unity's Vector3 == accepts a tiny difference.
    /// </summary>
    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 up => new(0, 1, 0);
        public static Vector3 zero => new(0, 0, 0);
        public float magnitude => numerics.Length();
        /// <summary>
        /// A zero vector gives NaN components here, while Unity's normalized returns the zero
        /// vector.
        /// </summary>
        public Vector3 normalized => this * (1 / magnitude);
        internal N.Vector3 numerics => new(x, y, z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public struct Quaternion
    {
        const float rad = MathF.PI / 180;
        N.Quaternion q;

        Quaternion(N.Quaternion q) { this.q = q; }

        //Unity's order: about Z, then X, then Y
        public static Quaternion Euler(Vector3 euler) => new(N.Quaternion.CreateFromYawPitchRoll(euler.y * rad, euler.x * rad, euler.z * rad));
        internal static Quaternion AngleAxis(float angle, Vector3 axis) => new(N.Quaternion.CreateFromAxisAngle(N.Vector3.Normalize(axis.numerics), angle * rad));
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => new(N.Quaternion.Normalize(N.Quaternion.Slerp(a.q, b.q, Math.Clamp(t, 0, 1))));

        public static Quaternion operator *(Quaternion a, Quaternion b) => new(a.q * b.q);
        public static Vector3 operator *(Quaternion a, Vector3 v)
        {
            N.Vector3 r = N.Vector3.Transform(v.numerics, a.q);
            return new(r.X, r.Y, r.Z);
        }
        public static bool operator ==(Quaternion a, Quaternion b) => N.Quaternion.Dot(a.q, b.q) > 0.999999f;
        public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);
        public override bool Equals(object other) => other is Quaternion b && this == b;
        public override int GetHashCode() => q.GetHashCode();

        //degrees in [0, 360), read back in Unity's order
        internal Vector3 eulerAngles => new(
            Degrees(MathF.Asin(Math.Clamp(2 * (q.W * q.X - q.Y * q.Z), -1, 1))),
            Degrees(MathF.Atan2(2 * (q.X * q.Z + q.W * q.Y), 1 - 2 * (q.X * q.X + q.Y * q.Y))),
            Degrees(MathF.Atan2(2 * (q.X * q.Y + q.W * q.Z), 1 - 2 * (q.X * q.X + q.Z * q.Z))));

        static float Degrees(float radians) => (radians / rad % 360 + 360) % 360;
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;
        public static float Acos(float f) => MathF.Acos(f);
        public static float Atan(float f) => MathF.Atan(f);
        public static float Sqrt(float f) => MathF.Sqrt(f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);
    }
}
