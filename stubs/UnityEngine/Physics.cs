// Stand-in for Unity's physics: colliders (sphere, box, capsule) on layers, Physics.Raycast and
// OverlapSphere against them with layer masks, and Rigidbody whose velocity the loop integrates.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Vector3 center;

        internal Vector3 WorldCenter => transform.TransformPoint(center);
        internal float MaxScale
        {
            get { var s = transform.lossyScale; return Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); }
        }

        /// <summary>The point of the collider nearest to p (p itself when inside).</summary>
        internal abstract Vector3 ClosestPoint(Vector3 p);
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 c = WorldCenter, d = p - c;
            float r = radius * MaxScale;
            return d.magnitude <= r ? p : c + d.normalized * r;
        }
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            float r = radius * MaxScale, half = Mathf.Max(0f, height * MaxScale * 0.5f - r);
            Vector3 c = WorldCenter, axis = transform.up;
            Vector3 onAxis = c + axis * Mathf.Clamp(Vector3.Dot(p - c, axis), -half, half);
            Vector3 d = p - onAxis;
            return d.magnitude <= r ? p : onAxis + d.normalized * r;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - WorldCenter);
            Vector3 h = Vector3.Scale(size, transform.lossyScale) * 0.5f;
            local = new Vector3(Mathf.Clamp(local.x, -h.x, h.x), Mathf.Clamp(local.y, -h.y, h.y), Mathf.Clamp(local.z, -h.z, h.z));
            return WorldCenter + transform.rotation * local;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool useGravity = true;
        public bool isKinematic;

        internal void Integrate(float dt)
        {
            // This stub only applies gravity and velocity, so the body passes through colliders,
            // whereas Unity's Rigidbody collides with them.
            if (isKinematic) return;
            if (useGravity) velocity += Physics.gravity * dt;
            transform.position += velocity * dt;
        }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        internal static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction q) =>
            World.Live.SelectMany(o => o.GetComponents<Collider>())
                .Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0
                            && !(c.isTrigger && q == QueryTriggerInteraction.Ignore));

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, q);

        /// <summary>Marches along the ray and refines the first entry into any collider.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
            int layerMask, QueryTriggerInteraction q)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            float best = float.MaxValue;
            foreach (var c in Colliders(layerMask, q))
            {
                float? t = Entry(c, origin, dir, Mathf.Min(maxDistance, best));
                if (t == null) continue;
                best = t.Value;
                Vector3 p = origin + dir * best;
                Vector3 outside = p - dir * 0.01f;
                Vector3 n = (outside - c.ClosestPoint(outside)).normalized;
                hitInfo = new RaycastHit { point = p, distance = best, collider = c, normal = n.sqrMagnitude > 0f ? n : -dir };
            }
            return hitInfo.collider != null;
        }

        private static float? Entry(Collider c, Vector3 o, Vector3 d, float max)
        {
            const float step = 0.05f;
            // Unity reports no hit on a collider whose volume already holds the ray's origin, but
            // this stub returns that collider at distance 0.
            if (Inside(c, o)) return 0f;
            // Sampling every 0.05 units can step over a collider thinner than that, which Unity's
            // exact ray test would hit; only a sampled point found inside starts the 12-step
            // bisection.
            for (float t = step; t <= max + step; t += step)
            {
                float tt = Mathf.Min(t, max);
                if (!Inside(c, o + d * tt)) { if (tt >= max) break; continue; }
                float lo = tt - step, hi = tt;
                for (int i = 0; i < 12; i++) { float mid = (lo + hi) * 0.5f; if (Inside(c, o + d * mid)) hi = mid; else lo = mid; }
                return hi;
            }
            return null;
        }

        private static bool Inside(Collider c, Vector3 p) => (c.ClosestPoint(p) - p).sqrMagnitude < 1e-8f;

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction q) =>
            Colliders(layerMask, q).Where(c => (c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            OverlapSphere(position, radius, layerMask, QueryTriggerInteraction.UseGlobal);
    }
}
