// A plain stand-in for the Unity engine, written for this project: bodies that fall, trigger
// messages, ray and overlap queries, and a 2D box cast. Solid colliders do not push each other.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Bodies fall by gravity step by step, the queries walk the Host's active colliders one by
    /// one, and each step's trigger pairs are compared with the last step's to send messages.
    /// Colliders ignore the transform's scale, unlike Unity, where size and radius grow with it.
    /// Only OnTriggerEnter and OnTriggerExit are sent, while Unity also sends OnTriggerStay each
    /// step.
    /// </summary>
    public struct LayerMask
    {
        internal int value;

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
    }

    public enum ForceMode
    {
        Impulse
    }

    public sealed class Rigidbody : Component
    {
        public bool isKinematic;
        public Vector3 velocity;

        /// <summary>
        /// An impulse on the body's mass of 1.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            // The mode is ignored, and the velocity changes on a kinematic body too, where Unity's
            // AddForce leaves a kinematic body alone.
            velocity += force;
        }
    }

    public abstract class Collider : Component
    {
        public bool isTrigger;

        internal abstract Vector3 Center { get; }

        /// <summary>
        /// Half the size of the world box around the collider.
        /// </summary>
        internal abstract Vector3 Extents { get; }

        internal abstract Vector3 ClosestPoint(Vector3 point);

        /// <summary>
        /// The distance along a unit direction, or a negative one where the ray misses or starts
        /// inside.
        /// </summary>
        internal abstract float Cast(Vector3 origin, Vector3 direction);
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Vector3 Center { get { return transform.position + transform.rotation * center; } }

        internal override Vector3 Extents
        {
            get
            {
                Quaternion q = transform.rotation;
                Vector3 r = q * Vector3.right, u = q * Vector3.up, f = q * Vector3.forward, h = size * 0.5f;
                return new Vector3(
                    Math.Abs(r.x) * h.x + Math.Abs(u.x) * h.y + Math.Abs(f.x) * h.z,
                    Math.Abs(r.y) * h.x + Math.Abs(u.y) * h.y + Math.Abs(f.y) * h.z,
                    Math.Abs(r.z) * h.x + Math.Abs(u.z) * h.y + Math.Abs(f.z) * h.z);
            }
        }

        internal override Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (point - Center), h = size * 0.5f;
            local = new Vector3(Mathf.Clamp(local.x, -h.x, h.x), Mathf.Clamp(local.y, -h.y, h.y), Mathf.Clamp(local.z, -h.z, h.z));
            return Center + transform.rotation * local;
        }

        internal override float Cast(Vector3 origin, Vector3 direction)
        {
            Quaternion inv = Quaternion.Inverse(transform.rotation);
            Vector3 o = inv * (origin - Center), d = inv * direction, h = size * 0.5f;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, hs = { h.x, h.y, h.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ds[i]) < 1e-8f)
                {
                    if (Math.Abs(os[i]) > hs[i]) return -1f;
                    continue;
                }
                float t1 = (-hs[i] - os[i]) / ds[i], t2 = (hs[i] - os[i]) / ds[i];
                enter = Math.Max(enter, Math.Min(t1, t2));
                exit = Math.Min(exit, Math.Max(t1, t2));
            }
            return enter >= 0f && enter <= exit ? enter : -1f;
        }
    }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Vector3 Center { get { return transform.position + transform.rotation * center; } }

        internal override Vector3 Extents { get { return Vector3.one * radius; } }

        internal override Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 d = point - Center;
            return d.magnitude <= radius ? point : Center + d.normalized * radius;
        }

        internal override float Cast(Vector3 origin, Vector3 direction)
        {
            Vector3 oc = origin - Center;
            float b = Vector3.Dot(oc, direction), c = Vector3.Dot(oc, oc) - radius * radius;
            float disc = b * b - c;
            if (c < 0f || disc < 0f) return -1f;
            float t = -b - (float)Math.Sqrt(disc);
            return t >= 0f ? t : -1f;
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
        internal float distance;
    }

    public static class Physics
    {
        private static readonly Vector3 _gravity = new Vector3(0f, -9.81f, 0f);
        private static readonly HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit { distance = float.PositiveInfinity };
            Vector3 dir = direction.normalized;
            foreach (Collider c in Host.Active<Collider>())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                float t = c.Cast(origin, dir);
                if (t >= 0f && t <= maxDistance && t < hitInfo.distance)
                {
                    hitInfo = new RaycastHit { collider = c, distance = t };
                }
            }
            return hitInfo.collider != null;
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask)
        {
            int count = 0;
            foreach (Collider c in Host.Active<Collider>())
            {
                if (count == results.Length) break;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (Vector3.Distance(c.ClosestPoint(position), position) <= radius) results[count++] = c;
            }
            return count;
        }

        /// <summary>
        /// One step: gravity moves the dynamic bodies, then triggers learn what entered or left
        /// them. Only a collider with a body on its object sets a trigger off.
        /// </summary>
        internal static void Simulate()
        {
            foreach (Rigidbody rb in Host.Active<Rigidbody>())
            {
                if (rb.isKinematic) continue;
                rb.velocity += _gravity * Time.deltaTime;
                rb.transform.position += rb.velocity * Time.deltaTime;
            }

            List<Collider> colliders = Host.Active<Collider>();
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            foreach (Collider trigger in colliders)
            {
                if (!trigger.isTrigger) continue;
                foreach (Collider other in colliders)
                {
                    if (other == trigger || other.GetComponent<Rigidbody>() == null || !Overlaps(trigger, other)) continue;
                    // Two triggers that both carry bodies are found from each side, so each object
                    // gets every message twice, where Unity sends one.
                    now.Add((trigger, other));
                    if (!_touching.Contains((trigger, other))) SendTrigger("OnTriggerEnter", trigger, other);
                }
            }
            foreach ((Collider, Collider) pair in _touching)
            {
                if (!now.Contains(pair) && colliders.Contains(pair.Item1) && colliders.Contains(pair.Item2))
                {
                    SendTrigger("OnTriggerExit", pair.Item1, pair.Item2);
                }
            }
            _touching.Clear();
            _touching.UnionWith(now);
        }

        internal static void Reset()
        {
            _touching.Clear();
        }

        private static bool Overlaps(Collider a, Collider b)
        {
            if (b is SphereCollider sb) return Vector3.Distance(a.ClosestPoint(sb.Center), sb.Center) <= sb.radius;
            if (a is SphereCollider sa) return Vector3.Distance(b.ClosestPoint(sa.Center), sa.Center) <= sa.radius;
            // Two boxes are compared by the axis-aligned boxes around them, so rotated boxes can
            // touch here where Unity's exact test finds a gap.
            Vector3 d = a.Center - b.Center, e = a.Extents + b.Extents;
            return Math.Abs(d.x) <= e.x && Math.Abs(d.y) <= e.y && Math.Abs(d.z) <= e.z;
        }

        private static void SendTrigger(string message, Collider trigger, Collider other)
        {
            Host.SendMessage(trigger.gameObject, message, other);
            Host.SendMessage(other.gameObject, message, trigger);
        }
    }

    public sealed class BoxCollider2D : Behaviour
    {
        public Vector2 size = Vector2.one;
    }

    public struct ContactFilter2D
    {
        internal bool useLayerMask;
        internal LayerMask layerMask;

        public void SetLayerMask(LayerMask mask)
        {
            layerMask = mask;
            useLayerMask = true;
        }
    }

    public struct RaycastHit2D
    {
        public Vector2 point;
        public Vector2 normal;
        internal float distance;
    }

    public static class Physics2D
    {
        /// <summary>
        /// Sweeps an upright box from origin along direction and fills results nearest first. A
        /// box it starts in is hit at distance 0 on the face it is least deep behind. The normal
        /// is the hit face's, and the point the nearest of that box to the swept box's centre.
        /// </summary>
        public static int BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction,
            ContactFilter2D contactFilter, RaycastHit2D[] results, float distance)
        {
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            Vector3 d3 = ((Vector3)direction).normalized;
            Vector2 d = d3;
            // The angle is not used, nor the collider's rotation or scale, and the filter honours
            // only its layer mask, unlike Unity.
            foreach (BoxCollider2D box in Host.Active<BoxCollider2D>())
            {
                if (contactFilter.useLayerMask && (contactFilter.layerMask & (1 << box.gameObject.layer)) == 0) continue;
                Vector2 c = box.transform.position;
                Vector2 h = (box.size + size) * 0.5f, o = origin - c;
                float t;
                Vector2 normal;
                if (Math.Abs(o.x) < h.x && Math.Abs(o.y) < h.y)
                {
                    t = 0f;
                    normal = h.x - Math.Abs(o.x) < h.y - Math.Abs(o.y) ? new Vector2(Math.Sign(o.x), 0f) : new Vector2(0f, Math.Sign(o.y));
                }
                else if (!Sweep(o, d, h, out t, out normal) || t > distance)
                {
                    continue;
                }
                Vector2 at = origin + d * t, half = box.size * 0.5f;
                Vector2 point = new Vector2(Mathf.Clamp(at.x, c.x - half.x, c.x + half.x), Mathf.Clamp(at.y, c.y - half.y, c.y + half.y));
                hits.Add(new RaycastHit2D { point = point, normal = normal, distance = t });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            int count = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < count; i++) results[i] = hits[i];
            return count;
        }

        private static bool Sweep(Vector2 o, Vector2 d, Vector2 h, out float enter, out Vector2 normal)
        {
            enter = float.NegativeInfinity;
            normal = Vector2.zero;
            float exit = float.PositiveInfinity;
            float[] os = { o.x, o.y }, ds = { d.x, d.y }, hs = { h.x, h.y };
            for (int i = 0; i < 2; i++)
            {
                if (ds[i] == 0f)
                {
                    if (Math.Abs(os[i]) >= hs[i]) return false;
                    continue;
                }
                float t1 = (-hs[i] - os[i]) / ds[i], t2 = (hs[i] - os[i]) / ds[i];
                if (Math.Min(t1, t2) > enter)
                {
                    enter = Math.Min(t1, t2);
                    normal = i == 0 ? new Vector2(-Math.Sign(ds[i]), 0f) : new Vector2(0f, -Math.Sign(ds[i]));
                }
                exit = Math.Min(exit, Math.Max(t1, t2));
            }
            return enter >= 0f && enter <= exit;
        }
    }
}
