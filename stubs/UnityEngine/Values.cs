// Stand-in for the Unity engine's value types and maths (Vector2, Vector3, Quaternion, Color, Mathf,
// Random). Plain: Quaternion only keeps the Euler angles that it was made from.
namespace UnityEngine
{
    /// <summary>
    /// Equality of these records, == included, is exact on each coordinate. Unity's Vector2 and
    /// Vector3 == allow a tiny difference.
    /// </summary>
    public record struct Vector2(float x, float y)
    {
        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        public static float Distance(Vector2 a, Vector2 b) => System.MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
    }

    public record struct Vector3(float x, float y, float z = 0f)
    {
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public record struct Quaternion(Vector3 eulerAngles)
    {
        public static Quaternion identity => new Quaternion(Vector3.zero);
        public static Quaternion Euler(Vector3 euler) => new Quaternion(euler);
    }

    public record struct Color(float r, float g, float b, float a = 1f)
    {
        public static Color white => new Color(1f, 1f, 1f);
        public static Color operator +(Color x, Color y) => new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a);
        public static Color operator -(Color x, Color y) => new Color(x.r - y.r, x.g - y.g, x.b - y.b, x.a - y.a);
        public static Color operator *(Color x, float d) => new Color(x.r * d, x.g * d, x.b * d, x.a * d);
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();
        /// <summary>The upper bound is excluded.</summary>
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
        /// <summary>
        /// NextDouble stays below 1, so maxInclusive itself never comes out, unlike Unity.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
    }
}
