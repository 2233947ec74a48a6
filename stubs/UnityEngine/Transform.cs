// Stand-in for UnityEngine's Transform/RectTransform and math types (Vector2, Vector3, Quaternion, Color, Ray, Bounds).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Stores only local position and rotation and derives world values up the parent chain, a
    /// child's world position being its parent's position plus the parent's rotation applied to the
    /// local offset; the setters invert this, and SetParent by default keeps the world pose. Unlike
    /// Unity, transforms have no scale, so a parent never stretches a child's offset.
    /// </summary>
    public class Transform : Component
    {
        internal Transform p;
        internal List<Transform> ch = new();
        [SerializeField] internal Vector3 lp;
        [SerializeField] internal Quaternion lr = Quaternion.identity;
        public Transform parent { get => p; set => SetParent(value); }
        public Transform root => p is null ? this : p.root;
        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 position { get => p is null ? lp : p.position + p.rotation * lp; set => lp = p is null ? value : Quaternion.Inverse(p.rotation) * (value - p.position); }
        public Quaternion rotation { get => p is null ? lr : p.rotation * lr; set => lr = p is null ? value : Quaternion.Inverse(p.rotation) * value; }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public void Translate(Vector3 translation, Space relativeTo) => position += translation; // the game only moves in world space
        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            var v = position; var r = rotation; var s = go.Scn;
            p?.ch.Remove(this); p = parent;
            if (parent is null) go.sc = s; else parent.ch.Add(this);
            if (worldPositionStays) { position = v; rotation = r; }
        }
    }

    /// <summary>
    /// Has only World; Unity's Space also has Self, which moves along the object's own axes.
    /// </summary>
    public enum Space { World }

    public class RectTransform : Transform { public Vector2 sizeDelta; }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public float magnitude => (float)Math.Sqrt(x * x + y * y);
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y);
        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2})");
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => default;
        public static Vector3 forward => new(0, 0, 1);
        public static Vector3 up => new(0, 1, 0);
        public static Vector3 right => new(1, 0, 0);
        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new(0, 0, 0, 1);
        public static Quaternion operator *(Quaternion a, Quaternion b) => new(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y, a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z); var t = 2 * Vector3.Cross(u, v);
            return v + q.w * t + Vector3.Cross(u, t);
        }
        public static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);
        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            axis = axis.normalized; var h = angle * Math.PI / 360; var s = (float)Math.Sin(h);
            return new(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(h));
        }
        public static Quaternion Euler(float x, float y, float z) => AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);
        public Vector3 eulerAngles
        {
            get
            {
                double X = x, Y = y, Z = z, W = w, m12 = 2 * (Y * Z - W * X), m10 = 2 * (X * Y + W * Z), m11 = 1 - 2 * (X * X + Z * Z),
                    c = Math.Sqrt(m10 * m10 + m11 * m11), ax = Math.Atan2(-m12, c), ay, az = 0;
                if (c > 1e-3) { ay = Math.Atan2(2 * (X * Z + W * Y), 1 - 2 * (X * X + Y * Y)); az = Math.Atan2(m10, m11); }
                else { ax = Math.CopySign(Math.PI / 2, -m12); ay = Math.Atan2(2 * (W * Y - X * Z), 1 - 2 * (Y * Y + Z * Z)); }
                return new(A(ax), A(ay), A(az));
            }
        }
        static float A(double r) { var d = (float)((r * 180 / Math.PI + 360) % 360); return d >= 360 ? 0 : d; }
        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            // A zero forward vector returns identity here without the warning Unity logs for it.
            var f = forward.normalized; if (f.sqrMagnitude == 0) return identity;
            var r = Vector3.Cross(upwards, f).normalized; if (r.sqrMagnitude == 0) r = Vector3.right;
            var u = Vector3.Cross(f, r); float t = r.x + u.y + f.z, s;
            if (t > 0) { s = (float)Math.Sqrt(t + 1) * 2; return new((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4); }
            if (r.x > u.y && r.x > f.z) { s = (float)Math.Sqrt(1 + r.x - u.y - f.z) * 2; return new(s / 4, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s); }
            if (u.y > f.z) { s = (float)Math.Sqrt(1 + u.y - r.x - f.z) * 2; return new((u.x + r.y) / s, s / 4, (f.y + u.z) / s, (f.x - r.z) / s); }
            s = (float)Math.Sqrt(1 + f.z - r.x - u.y) * 2; return new((f.x + r.z) / s, (f.y + u.z) / s, s / 4, (r.y - u.x) / s);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new(1, 1, 1);
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
    }
}
