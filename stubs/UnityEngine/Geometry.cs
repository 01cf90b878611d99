// Part of a plain stand-in for the Unity engine, written for this project: Rect, Ray, Plane, Bounds and Mathf.
using System;

namespace UnityEngine
{
    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        /// <summary>
        /// The smaller edge is taken, so x = 10 and width = -4 give xMin 6 and xMax 10. Unity's
        /// xMin is x itself and its xMax is x + width, so there a negative width puts xMax below
        /// xMin.
        /// </summary>
        public float xMin => MathF.Min(x, x + width);
        public float yMin => MathF.Min(y, y + height);
        public float xMax => MathF.Max(x, x + width);
        public float yMax => MathF.Max(y, y + height);

        // Min edges are inside, max edges are outside.
        public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;

        // Both clamp to the rectangle: PointToNormalized gives 0..1 on each axis.
        public static Vector2 PointToNormalized(Rect r, Vector2 point) =>
            new Vector2(Mathf.InverseLerp(r.x, r.x + r.width, point.x), Mathf.InverseLerp(r.y, r.y + r.height, point.y));
    }

    public struct Ray
    {
        Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; m_Direction = direction.normalized; }

        public Vector3 origin;
        /// <summary>
        /// Read-only in this stub, while Unity's Ray.direction can also be set.
        /// </summary>
        public Vector3 direction => m_Direction;
    }

    // The plane holds the points p with Dot(normal, p) + distance == 0.
    public struct Plane
    {
        Vector3 m_Normal;
        public float distance;

        public Plane(Vector3 inNormal, Vector3 inPoint) { m_Normal = inNormal.normalized; distance = -Vector3.Dot(m_Normal, inPoint); }

        public Vector3 normal => m_Normal;

        public float GetDistanceToPoint(Vector3 point) => Vector3.Dot(m_Normal, point) + distance;
    }

    public struct Bounds
    {
        public Vector3 center, extents;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

        public Vector3 size => extents * 2f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        public void SetMinMax(Vector3 min, Vector3 max) { extents = (max - min) * 0.5f; center = min + extents; }
        public void Encapsulate(Vector3 point) => SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
        public void Encapsulate(Bounds b) { Encapsulate(b.center - b.extents); Encapsulate(b.center + b.extents); }
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;
        public const float Deg2Rad = MathF.PI / 180f;
        public const float Rad2Deg = 1f / Deg2Rad;
        public const float Infinity = float.PositiveInfinity;
        public static readonly float Epsilon = float.Epsilon;

        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
        public static float Tan(float f) => MathF.Tan(f);
        public static float Asin(float f) => MathF.Asin(f);
        public static float Atan(float f) => MathF.Atan(f);
        public static float Sqrt(float f) => MathF.Sqrt(f);
        public static float Abs(float f) => MathF.Abs(f);
        public static int Abs(int i) => Math.Abs(i);
        public static float Pow(float f, float p) => MathF.Pow(f, p);

        public static float Min(float a, float b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;

        // Halves round to the even neighbour, as in Unity.
        public static float Round(float f) => MathF.Round(f);
        public static float Floor(float f) => MathF.Floor(f);

        // 1 for zero and positive numbers, -1 for negative ones.
        public static float Sign(float f) => f >= 0f ? 1f : -1f;

        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;

        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;
    }
}
