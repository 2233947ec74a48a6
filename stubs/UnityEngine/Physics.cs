// Stand-in for UnityEngine's physics: Physics.Raycast, sphere colliders, rigidbodies and collision messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Impulse }
    public class Collider : Behaviour { }
    public class SphereCollider : Collider { public float radius = .5f; }
    public class Collision { public Collider collider; public GameObject gameObject => collider.gameObject; public Transform transform => collider.transform; }
    public struct RaycastHit { public Collider collider; public Vector3 point; public float distance; public Transform transform => collider.transform; }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public float mass = 1;
        public bool detectCollisions = true;
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => velocity += force / mass * (mode == ForceMode.Impulse ? 1 : Time.fixedDeltaTime);
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => angularVelocity += torque / mass * (mode == ForceMode.Impulse ? 1 : Time.fixedDeltaTime);
    }

    public static class Physics
    {
        internal static HashSet<(Collider, Collider)> touch = new();
        static List<SphereCollider> Cols() => Engine.On().OfType<SphereCollider>().ToList();

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity)
        {
            hitInfo = default; var ok = false;
            foreach (var c in Cols())
            {
                var o = ray.origin - c.transform.position;
                float b = Vector3.Dot(o, ray.direction), q = o.sqrMagnitude - c.radius * c.radius, d = b * b - q;
                if (q <= 0 || d < 0) continue;
                var t = -b - (float)Math.Sqrt(d);
                if (t >= 0 && t <= maxDistance) { maxDistance = t; ok = true; hitInfo = new RaycastHit { collider = c, point = ray.GetPoint(t), distance = t }; }
            }
            return ok;
        }

        internal static void Step()
        {
            float dt = Time.fixedDeltaTime;
            foreach (var b in Engine.On().OfType<Rigidbody>().ToList())
            {
                var t = b.transform; var w = b.angularVelocity;
                // No gravity is applied and velocity loses a tenth each step, while Unity's
                // rigidbodies fall under gravity and slow only by drag.
                t.position += b.velocity * dt; b.velocity *= .9f;
                if (w.sqrMagnitude > 0) t.rotation = Quaternion.AngleAxis(w.magnitude * dt * 57.29578f, w) * t.rotation;
                b.angularVelocity *= .9f;
            }
            var cs = Cols(); var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < cs.Count; i++)
                for (int j = i + 1; j < cs.Count; j++)
                {
                    SphereCollider a = cs[i], c = cs[j];
                    if (Vector3.Distance(a.transform.position, c.transform.position) > a.radius + c.radius || !Det(a) && !Det(c)) continue;
                    now.Add((a, c));
                    if (!touch.Contains((a, c))) { Hit(a, c); Hit(c, a); }
                }
            touch = now;
        }
        static bool Det(Collider c) => c.GetComponentInParent<Rigidbody>() is { detectCollisions: true };
        static void Hit(Collider a, Collider o)
        {
            var h = new Collision { collider = o };
            // Only handlers taking one argument are found, because Send matches argument count;
            // Unity also calls an OnCollisionEnter with no parameter.
            foreach (var c in a.go.comps.ToArray()) if (c.aw) Engine.Send(c, "OnCollisionEnter", h);
        }
    }
}
