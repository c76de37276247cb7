// Stand-in for Unity's math types (UnityEngine), written for this project; rotations hand on to System.Numerics.
using System;
using System.Globalization;
using Num = System.Numerics;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public Vector3(float x, float y) : this(x, y, 0) { }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 right => new Vector3(1, 0, 0);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        // Unity compares vectors within 1e-5.
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).Sqr() < 1e-10f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

        public static float Distance(Vector3 a, Vector3 b) => MathF.Sqrt((a - b).Sqr());
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Math.Clamp(t, 0, 1);
            return a + (b - a) * t;
        }

        internal float Sqr() => x * x + y * y + z * z;
        internal Num.Vector3 N => new Num.Vector3(x, y, z);
        internal static Vector3 From(Num.Vector3 v) => new Vector3(v.X, v.Y, v.Z);

        public override bool Equals(object o) => o is Vector3 v && x == v.x && y == v.y && z == v.z;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 one => new Vector2(1, 1);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);

        public static float Distance(Vector2 a, Vector2 b) => MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
    }

    public struct Vector2Int
    {
        public int x, y;

        public Vector2Int(int x, int y) { this.x = x; this.y = y; }

        public static Vector2Int up => new Vector2Int(0, 1);
        public static Vector2Int down => new Vector2Int(0, -1);
        public static Vector2Int left => new Vector2Int(-1, 0);
        public static Vector2Int right => new Vector2Int(1, 0);

        public static Vector2Int operator +(Vector2Int a, Vector2Int b) => new Vector2Int(a.x + b.x, a.y + b.y);
        public static bool operator ==(Vector2Int a, Vector2Int b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Vector2Int a, Vector2Int b) => !(a == b);
        public static implicit operator Vector2(Vector2Int v) => new Vector2(v.x, v.y);

        public static float Distance(Vector2Int a, Vector2Int b) => Vector2.Distance(a, b);

        public override bool Equals(object o) => o is Vector2Int v && v == this;
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => "(" + x + ", " + y + ")";
    }

    public struct Quaternion
    {
        /// <summary>
        /// The components are internal here, while Unity's Quaternion exposes x, y, z and w
        /// publicly.
        /// </summary>
        internal float x, y, z, w;

        internal Quaternion(Num.Quaternion q) { x = q.X; y = q.Y; z = q.Z; w = q.W; }
        internal Num.Quaternion N => new Num.Quaternion(x, y, z, w);

        // z first, then x, then y, in degrees.
        public static Quaternion Euler(Vector3 e) => new Quaternion(System.Numerics.Quaternion.CreateFromYawPitchRoll(e.y * Mathf.Deg2Rad, e.x * Mathf.Deg2Rad, e.z * Mathf.Deg2Rad));
        public static Quaternion AngleAxis(float angle, Vector3 axis) => new Quaternion(System.Numerics.Quaternion.CreateFromAxisAngle(Num.Vector3.Normalize(axis.N), angle * Mathf.Deg2Rad));

        // Inverse of Euler: R = Ry * Rx * Rz, so the rotated forward and up give y, x and z.
        internal Vector3 eulerAngles
        {
            get
            {
                Num.Vector3 f = Num.Vector3.Transform(Num.Vector3.UnitZ, this.N);
                Num.Vector3 u = Num.Vector3.Transform(Num.Vector3.UnitY, this.N);
                Num.Vector3 r = Num.Vector3.Transform(Num.Vector3.UnitX, this.N);
                float ex = MathF.Asin(Math.Clamp(-f.Y, -1, 1));
                float ey = MathF.Atan2(f.X, f.Z);
                float ez = MathF.Atan2(r.Y, u.Y);
                return new Vector3(Wrap(ex * Mathf.Rad2Deg), Wrap(ey * Mathf.Rad2Deg), Wrap(ez * Mathf.Rad2Deg));
            }
        }

        static float Wrap(float a)
        {
            a %= 360;
            return a < 0 ? a + 360 : a;
        }
    }

    public struct Color
    {
        /// <summary>
        /// Only three channels: Unity's Color also has an alpha a, and its blue and red have alpha
        /// 1.
        /// </summary>
        public float r, g, b;

        public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; }

        public static Color blue => new Color(0, 0, 1);
        public static Color red => new Color(1, 0, 0);
    }

    public static class Mathf
    {
        public const float Infinity = float.PositiveInfinity;
        internal const float Deg2Rad = MathF.PI / 180;
        public const float Rad2Deg = 180 / MathF.PI;

        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static float Sqrt(float f) => MathF.Sqrt(f);
        public static float Atan2(float y, float x) => MathF.Atan2(y, x);
        public static int CeilToInt(float f) => (int)MathF.Ceiling(f);
        public static float Clamp(float v, float min, float max) => Math.Clamp(v, min, max);

        static readonly int[] perm = MakePermutation();

        static int[] MakePermutation()
        {
            int[] p = new int[512];
            // The lattice is shuffled with a fixed seed, so the noise repeats from run to run but
            // does not match Unity's own noise values.
            var rng = new System.Random(1);
            int[] order = new int[256];
            for (int i = 0; i < 256; i++) order[i] = i;
            rng.Shuffle(order);
            for (int i = 0; i < 512; i++) p[i] = order[i & 255];
            return p;
        }

        // Gradient noise on a unit lattice, smoothed with the quintic fade, scaled into [0, 1].
        public static float PerlinNoise(float x, float y)
        {
            int xi = (int)MathF.Floor(x) & 255, yi = (int)MathF.Floor(y) & 255;
            float xf = x - MathF.Floor(x), yf = y - MathF.Floor(y);
            float u = Fade(xf), v = Fade(yf);
            float n00 = Grad(perm[perm[xi] + yi], xf, yf);
            float n10 = Grad(perm[perm[xi + 1] + yi], xf - 1, yf);
            float n01 = Grad(perm[perm[xi] + yi + 1], xf, yf - 1);
            float n11 = Grad(perm[perm[xi + 1] + yi + 1], xf - 1, yf - 1);
            float n = Lerp(Lerp(n00, n10, u), Lerp(n01, n11, u), v);
            // Clamping keeps results in [0, 1], while Unity's PerlinNoise can come out slightly
            // below 0 or above 1.
            return Math.Clamp((n + 1) / 2, 0, 1);
        }

        static float Fade(float t) => t * t * t * (t * (t * 6 - 15) + 10);
        static float Lerp(float a, float b, float t) => a + (b - a) * t;

        static float Grad(int hash, float x, float y)
        {
            switch (hash & 7)
            {
                case 0: return x + y;
                case 1: return -x + y;
                case 2: return x - y;
                case 3: return -x - y;
                case 4: return x;
                case 5: return -x;
                case 6: return y;
                default: return -y;
            }
        }
    }

    public static class Random
    {
        static System.Random rng = new System.Random();

        /// <summary>
        /// System.Random backs this, so a given seed gives a different sequence than Unity's
        /// generator.
        /// </summary>
        public static void InitState(int seed) => rng = new System.Random(seed);
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
    }
}
