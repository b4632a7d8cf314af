// Stands in for Unity's physics: colliders as axis-aligned world bounds, raycasts, trigger enter/exit messages, CharacterController and Rigidbody.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        static int nextId;
        static readonly List<Collider> all = new List<Collider>();
        internal readonly int id = ++nextId;
        bool enabledValue = true;
        public bool isTrigger;
        static int liveVersion = -1;
        static List<Collider> live;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                Engine.version++;
            }
        }

        static Collider()
        {
            Engine.AddSystem(Physics.Step);
        }

        public Collider()
        {
            all.Add(this);
            Engine.version++;
        }

        /// <summary>The enabled colliders on active objects.</summary>
        internal static List<Collider> Live()
        {
            if (liveVersion == Engine.version) return live;
            all.RemoveAll(c => c.destroyed);
            live = all.Where(c => c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy).ToList();
            liveVersion = Engine.version;
            return live;
        }

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>The world-space axis-aligned bounds of a local box under the transform's position, rotation and scale.</summary>
        internal Bounds WorldBox(Vector3 center, Vector3 size)
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 ax = m.MultiplyVector(new Vector3(size.x, 0f, 0f)), ay = m.MultiplyVector(new Vector3(0f, size.y, 0f)), az = m.MultiplyVector(new Vector3(0f, 0f, size.z));
            var span = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x), Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y), Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
            return new Bounds(m.MultiplyPoint3x4(center), span);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        public override Bounds bounds => WorldBox(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        internal Vector3 WorldCenter => transform.TransformPoint(center);

        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        public override Bounds bounds => new Bounds(WorldCenter, Vector3.one * (WorldRadius * 2f));
    }

    public class CharacterController : Collider
    {
        public float height = 2f;
        public float radius = 0.5f;
        public Vector3 center = Vector3.zero;

        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                float r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.z));
                return new Bounds(transform.TransformPoint(center), new Vector3(r * 2f, Math.Max(height * Math.Abs(s.y), r * 2f), r * 2f));
            }
        }

        /// <summary>Moves along the ground plane by speed for this frame; there is no floor or wall to resolve, so it is always grounded.</summary>
        public bool SimpleMove(Vector3 speed)
        {
            if (!enabled) return false;
            // Unity's SimpleMove also applies gravity. Here the y part is dropped and nothing
            // moves downward, so an object above the ground stays at its height.
            transform.position += new Vector3(speed.x, 0f, speed.z) * Time.deltaTime;
            return true;
        }
    }

    /// <summary>
    /// Holds the two flags only: nothing simulates a body here, so useGravity and isKinematic
    /// change no motion. A Unity Rigidbody falls under gravity unless it is kinematic.
    /// </summary>
    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
    }

    public static class Physics
    {
        static readonly HashSet<(Collider a, Collider b)> touching = new HashSet<(Collider a, Collider b)>();
        static Dictionary<Collider, Bounds> lastBounds = new Dictionary<Collider, Bounds>();

        public static bool Raycast(Ray ray, float maxDistance, int layerMask) => Raycast(ray, out _, maxDistance, layerMask);

        /// <summary>The nearest enabled collider (triggers too) on the mask along the ray; a collider around the origin is not hit.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            float best = maxDistance;
            bool found = false;
            foreach (var collider in Collider.Live())
            {
                if ((layerMask & (1 << collider.gameObject.layer)) == 0) continue;
                float distance = collider is SphereCollider sphere
                    ? HitSphere(ray, sphere.WorldCenter, sphere.WorldRadius)
                    : HitBox(ray, collider.bounds);
                if (distance < 0f || distance > best) continue;
                best = distance;
                found = true;
                hitInfo = new RaycastHit { point = ray.GetPoint(distance), distance = distance, collider = collider };
            }
            return found;
        }

        static float HitBox(Ray ray, Bounds box)
        {
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            Vector3 o = ray.origin, d = ray.direction, lo = box.min, hi = box.max;
            for (int axis = 0; axis < 3; axis++)
            {
                float oa = axis == 0 ? o.x : axis == 1 ? o.y : o.z;
                float da = axis == 0 ? d.x : axis == 1 ? d.y : d.z;
                float la = axis == 0 ? lo.x : axis == 1 ? lo.y : lo.z;
                float ha = axis == 0 ? hi.x : axis == 1 ? hi.y : hi.z;
                if (Math.Abs(da) < 1e-8f)
                {
                    if (oa < la || oa > ha) return -1f;
                    continue;
                }
                float t1 = (la - oa) / da, t2 = (ha - oa) / da;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            return near <= far && near >= 0f ? near : -1f;
        }

        static float HitSphere(Ray ray, Vector3 center, float radius)
        {
            Vector3 toCenter = center - ray.origin;
            if (toCenter.sqrMagnitude <= radius * radius) return -1f;
            float along = Vector3.Dot(toCenter, ray.direction);
            float gap = radius * radius - (toCenter.sqrMagnitude - along * along);
            return gap < 0f || along < 0f ? -1f : along - (float)Math.Sqrt(gap);
        }

        static bool Overlaps(Collider a, Bounds boundsA, Collider b, Bounds boundsB)
        {
            if (!boundsA.Intersects(boundsB)) return false;
            if (a is SphereCollider sa && b is SphereCollider sb)
            {
                float reach = sa.WorldRadius + sb.WorldRadius;
                return (sa.WorldCenter - sb.WorldCenter).sqrMagnitude <= reach * reach;
            }
            if (a is SphereCollider sphere) return Closest(boundsB, sphere.WorldCenter, sphere.WorldRadius);
            if (b is SphereCollider other) return Closest(boundsA, other.WorldCenter, other.WorldRadius);
            // Pairs that are not both spheres count as touching as soon as their world
            // axis-aligned bounds meet. A rotated box, or a CharacterController's capsule,
            // therefore reaches further than in Unity, which tests the real shapes.
            return true;
        }

        static bool Closest(Bounds box, Vector3 center, float radius)
        {
            Vector3 lo = box.min, hi = box.max;
            var nearest = new Vector3(Mathf.Clamp(center.x, lo.x, hi.x), Mathf.Clamp(center.y, lo.y, hi.y), Mathf.Clamp(center.z, lo.z, hi.z));
            return (nearest - center).sqrMagnitude <= radius * radius;
        }

        /// <summary>Each frame that time runs: finds the overlapping pairs with a trigger (only pairs with a collider that moved, appeared or changed can change), then sends OnTriggerExit for pairs that moved apart and OnTriggerEnter for new ones.</summary>
        internal static void Step()
        {
            if (Time.deltaTime <= 0f) return;
            var live = Collider.Live();
            var boxes = new Dictionary<Collider, Bounds>(live.Count);
            var moved = new HashSet<Collider>();
            foreach (var collider in live)
            {
                var box = collider.bounds;
                boxes[collider] = box;
                if (!lastBounds.TryGetValue(collider, out var last) || last.center != box.center || last.size != box.size) moved.Add(collider);
            }
            lastBounds = boxes;
            var now = new HashSet<(Collider a, Collider b)>(touching.Where(p => boxes.ContainsKey(p.a) && boxes.ContainsKey(p.b) && !moved.Contains(p.a) && !moved.Contains(p.b)));
            foreach (var a in moved)
            {
                var boxA = boxes[a];
                foreach (var b in live)
                {
                    // Unity also needs a Rigidbody or CharacterController on one of the two
                    // colliders before it sends trigger messages; this test asks only that one of
                    // them be a trigger. Unity also sends OnTriggerStay each step, which this stub
                    // never sends.
                    if (a == b || !a.isTrigger && !b.isTrigger || a.gameObject == b.gameObject || !Overlaps(a, boxA, b, boxes[b])) continue;
                    now.Add(a.id < b.id ? (a, b) : (b, a));
                }
            }
            var stillLive = boxes;
            foreach (var pair in touching.Where(p => !now.Contains(p)).ToList())
            {
                touching.Remove(pair);
                // As in Unity, a collider destroyed, disabled or deactivated inside a trigger sends no exit.
                if (!stillLive.ContainsKey(pair.a) || !stillLive.ContainsKey(pair.b)) continue;
                Notify(pair.a, pair.b, "OnTriggerExit");
                Notify(pair.b, pair.a, "OnTriggerExit");
            }
            foreach (var pair in now.Where(p => !touching.Contains(p)).ToList())
            {
                touching.Add(pair);
                Notify(pair.a, pair.b, "OnTriggerEnter");
                Notify(pair.b, pair.a, "OnTriggerEnter");
            }
        }

        static void Notify(Collider to, Collider other, string message)
        {
            if (to.destroyed || !to.gameObject.activeInHierarchy) return;
            foreach (var behaviour in to.gameObject.GetComponents<MonoBehaviour>())
            {
                if (!behaviour.destroyed) Engine.Send(behaviour, message, other);
            }
        }
    }
}
