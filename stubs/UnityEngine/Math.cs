// Stand-in for the Unity engine's math types (Vector2, Vector3, Quaternion, Color, Mathf, Bounds, Rect):
// the members the game's scripts and the stand-in engine use, with Unity's public API and semantics.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
        public float magnitude => (float)Math.Sqrt(x * x + y * y);

        public static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);

        public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);

        // As Unity: equal when the difference is below 1e-5 in length.
        public static bool operator ==(Vector2 a, Vector2 b)
        {
            float lDx = a.x - b.x, lDy = a.y - b.y;
            return lDx * lDx + lDy * lDy < 9.99999944E-11f;
        }

        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public override bool Equals(object other) => other is Vector2 v && x == v.x && y == v.y;
        public override int GetHashCode() => HashCode.Combine(x, y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y) { this.x = x; this.y = y; z = 0f; }
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        // As Unity: equal when the difference is below 1e-5 in length.
        public static bool operator ==(Vector3 a, Vector3 b)
        {
            Vector3 lDiff = a - b;
            return lDiff.x * lDiff.x + lDiff.y * lDiff.y + lDiff.z * lDiff.z < 9.99999944E-11f;
        }

        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object other) => other is Vector3 v && x == v.x && y == v.y && z == v.z;
        public override int GetHashCode() => HashCode.Combine(x, y, z);

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    /// <summary>
    /// No == or != is defined here, unlike Unity's Quaternion, which counts rotations whose dot
    /// product is near 1 as equal.
    /// </summary>
    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        private const float kDeg2Rad = (float)(Math.PI / 180.0);
        private const float kRad2Deg = (float)(180.0 / Math.PI);

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            // v' = v + w t + q.xyz x t, with t = 2 (q.xyz x v)
            float lTx = 2f * (q.y * v.z - q.z * v.y);
            float lTy = 2f * (q.z * v.x - q.x * v.z);
            float lTz = 2f * (q.x * v.y - q.y * v.x);
            return new Vector3(
                v.x + q.w * lTx + (q.y * lTz - q.z * lTy),
                v.y + q.w * lTy + (q.z * lTx - q.x * lTz),
                v.z + q.w * lTz + (q.x * lTy - q.y * lTx));
        }

        public static Quaternion Inverse(Quaternion q)
        {
            float lNorm = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            if (lNorm == 0f) { return q; }
            return new Quaternion(-q.x / lNorm, -q.y / lNorm, -q.z / lNorm, q.w / lNorm);
        }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float lLen = axis.magnitude;
            if (lLen == 0f) { return identity; }
            float lHalf = angle * kDeg2Rad * 0.5f;
            float lS = (float)Math.Sin(lHalf) / lLen;
            return new Quaternion(axis.x * lS, axis.y * lS, axis.z * lS, (float)Math.Cos(lHalf));
        }

        // Degrees; as Unity, z is applied first, then x, then y.
        public static Quaternion Euler(float x, float y, float z) =>
            AngleAxis(y, Vector3.up) * AngleAxis(x, new Vector3(1f, 0f, 0f)) * AngleAxis(z, Vector3.forward);

        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        public Vector3 eulerAngles
        {
            get
            {
                // Rotation matrix entries of R = Ry * Rx * Rz.
                float lM12 = 2f * (y * z - w * x);
                float lSinX = Math.Clamp(-lM12, -1f, 1f);
                float lX = (float)Math.Asin(lSinX);
                float lY, lZ;
                if (Math.Abs(lSinX) < 0.99999f)
                {
                    lY = (float)Math.Atan2(2f * (x * z + w * y), 1f - 2f * (x * x + y * y));
                    lZ = (float)Math.Atan2(2f * (x * y + w * z), 1f - 2f * (x * x + z * z));
                }
                else
                {
                    lY = (float)Math.Atan2(-2f * (x * z - w * y), 1f - 2f * (y * y + z * z));
                    lZ = 0f;
                }
                return new Vector3(Wrap360(lX * kRad2Deg), Wrap360(lY * kRad2Deg), Wrap360(lZ * kRad2Deg));
            }
            set { this = Euler(value); }
        }

        private static float Wrap360(float pDeg)
        {
            float lDeg = pDeg % 360f;
            if (lDeg < 0f) { lDeg += 360f; }
            return lDeg >= 360f || lDeg == 0f ? 0f : lDeg;
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; a = 1f; }
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white => new Color(1f, 1f, 1f, 1f);

        public static Color operator +(Color c1, Color c2) => new Color(c1.r + c2.r, c1.g + c2.g, c1.b + c2.b, c1.a + c2.a);
        public static Color operator *(Color c, float f) => new Color(c.r * f, c.g * f, c.b * f, c.a * f);

        // H, S and V in 0..1; the result is opaque.
        public static Color HSVToRGB(float H, float S, float V)
        {
            if (S == 0f) { return new Color(V, V, V); }
            float lH = (H - (float)Math.Floor(H)) * 6f;
            int lSector = (int)Math.Floor(lH);
            float lF = lH - lSector;
            float lP = V * (1f - S);
            float lQ = V * (1f - S * lF);
            float lT = V * (1f - S * (1f - lF));
            switch (lSector)
            {
                case 0: return new Color(V, lT, lP);
                case 1: return new Color(lQ, V, lP);
                case 2: return new Color(lP, V, lT);
                case 3: return new Color(lP, lQ, V);
                case 4: return new Color(lT, lP, V);
                default: return new Color(V, lP, lQ);
            }
        }

        public static void RGBToHSV(Color rgbColor, out float H, out float S, out float V)
        {
            float lMax = Math.Max(rgbColor.r, Math.Max(rgbColor.g, rgbColor.b));
            float lMin = Math.Min(rgbColor.r, Math.Min(rgbColor.g, rgbColor.b));
            float lDelta = lMax - lMin;
            V = lMax;
            S = lMax > 0f ? lDelta / lMax : 0f;
            if (lDelta == 0f) { H = 0f; return; }
            if (lMax == rgbColor.r) { H = (rgbColor.g - rgbColor.b) / lDelta; }
            else if (lMax == rgbColor.g) { H = 2f + (rgbColor.b - rgbColor.r) / lDelta; }
            else { H = 4f + (rgbColor.r - rgbColor.g) / lDelta; }
            H /= 6f;
            if (H < 0f) { H += 1f; }
        }

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public static readonly float Epsilon = float.Epsilon;

        public static float Abs(float f) => Math.Abs(f);
        public static int Abs(int value) => Math.Abs(value);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Log(float f, float p) => (float)Math.Log(f, p);
        // As Unity: halves go to the even number.
        public static float Round(float f) => (float)Math.Round(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
    }

    public struct Bounds
    {
        private Vector3 mCenter;
        private Vector3 mExtents;

        public Bounds(Vector3 center, Vector3 size) { mCenter = center; mExtents = size * 0.5f; }

        public Vector3 center { get => mCenter; set => mCenter = value; }
        public Vector3 size { get => mExtents * 2f; set => mExtents = value * 0.5f; }
        public Vector3 extents { get => mExtents; set => mExtents = value; }
        public Vector3 min => mCenter - mExtents;
        public Vector3 max => mCenter + mExtents;

        // Edges count as inside.
        public bool Contains(Vector3 point)
        {
            Vector3 lMin = min, lMax = max;
            return point.x >= lMin.x && point.x <= lMax.x && point.y >= lMin.y && point.y <= lMax.y
                && point.z >= lMin.z && point.z <= lMax.z;
        }

        // Touching bounds intersect.
        public bool Intersects(Bounds bounds)
        {
            Vector3 lMin = min, lMax = max, lOMin = bounds.min, lOMax = bounds.max;
            return lMin.x <= lOMax.x && lMax.x >= lOMin.x && lMin.y <= lOMax.y && lMax.y >= lOMin.y
                && lMin.z <= lOMax.z && lMax.z >= lOMin.z;
        }

        public void Encapsulate(Vector3 point)
        {
            Vector3 lMin = min, lMax = max;
            SetMinMax(new Vector3(Math.Min(lMin.x, point.x), Math.Min(lMin.y, point.y), Math.Min(lMin.z, point.z)),
                new Vector3(Math.Max(lMax.x, point.x), Math.Max(lMax.y, point.y), Math.Max(lMax.z, point.z)));
        }

        public void Encapsulate(Bounds bounds)
        {
            Encapsulate(bounds.min);
            Encapsulate(bounds.max);
        }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            mExtents = (max - min) * 0.5f;
            mCenter = min + mExtents;
        }
    }

    public struct Rect
    {
        public float x { get; set; }
        public float y { get; set; }
        public float width { get; set; }
        public float height { get; set; }

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public float xMin => x;
        public float yMin => y;
        public float xMax => x + width;
        public float yMax => y + height;
        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);

        // As Unity: the min edges are inside, the max edges are not.
        public bool Contains(Vector2 point) =>
            point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
    }
}
