// Stand-in for Unity: Physics queries (Raycast, SphereCast, SphereCastNonAlloc, OverlapSphere) computed
// for real over the box and sphere colliders that are on, on active objects in loaded scenes, with
// layer masks; Ray and RaycastHit. As in Unity's default settings the queries also hit triggers, a ray
// or a single SphereCast does not find a collider it starts inside, and SphereCastNonAlloc reports the
// colliders the sphere already overlaps at distance 0. A swept sphere meets a box as the box grown by
// the radius (a little early at its edges and corners). Each fixed step a moving Rigidbody is pushed
// out of the solid colliders it went into and loses the speed that went into them (no bounce, no
// friction), and the triggers and collisions that begin, go on or end get their messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        /// <summary>Every layer but "Ignore Raycast".</summary>
        const int DefaultRaycastLayers = ~(1 << 2);
        const int AllLayers = ~0;
        static readonly Vector3 defaultGravity = new Vector3(0f, -9.81f, 0f);

        static Physics()
        {
            Host.ResetHooks += () => gravity = defaultGravity;
        }

        public static Vector3 gravity { get; set; } = defaultGravity;

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(origin, direction, out _, maxDistance, layerMask);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, 0f, direction, out hitInfo, maxDistance, layerMask);
        }

        /// <summary>Every collider the ray meets within maxDistance, in no set order (as Unity).</summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var dir = direction.normalized;
            var hits = new List<RaycastHit>();
            if (dir == Vector3.zero) return hits.ToArray();
            foreach (var c in PhysicsWorld.LiveColliders(layerMask))
            {
                if (c.WorldShape().Ray(origin, dir, maxDistance, 0f, out float t, out var normal)) hits.Add(new RaycastHit(c, origin + dir * t, normal, t));
            }
            return hits.ToArray();
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, radius, direction, out hitInfo, maxDistance, layerMask);
        }

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var dir = direction.normalized;
            var start = Shape.Sphere(origin, radius);
            int count = 0;
            foreach (var c in PhysicsWorld.LiveColliders(layerMask))
            {
                if (count >= results.Length) break;
                var shape = c.WorldShape();
                if (Shape.Overlap(start, shape, out _, out _))
                {
                    results[count++] = new RaycastHit(c, Vector3.zero, -dir, 0f);
                }
                else if (dir != Vector3.zero && shape.Ray(origin, dir, maxDistance, radius, out float t, out var normal))
                {
                    var point = shape.ClosestPoint(origin + dir * t);
                    results[count++] = new RaycastHit(c, point, radius > 0f ? (origin + dir * t - point).normalized : normal, t);
                }
            }
            return count;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            var sphere = Shape.Sphere(position, radius);
            var found = new List<Collider>();
            foreach (var c in PhysicsWorld.LiveColliders(layerMask))
            {
                if (Shape.Overlap(sphere, c.WorldShape(), out _, out _)) found.Add(c);
            }
            return found.ToArray();
        }

        /// <summary>The nearest hit of a ray (radius 0) or of a swept sphere.</summary>
        static bool Cast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            var dir = direction.normalized;
            if (dir == Vector3.zero) return false;
            var start = Shape.Sphere(origin, radius);
            bool found = false;
            foreach (var c in PhysicsWorld.LiveColliders(layerMask))
            {
                var shape = c.WorldShape();
                if (radius > 0f && Shape.Overlap(start, shape, out _, out _)) continue;
                if (!shape.Ray(origin, dir, found ? hitInfo.distance : maxDistance, radius, out float t, out var normal)) continue;
                var point = origin + dir * t;
                if (radius > 0f)
                {
                    var surface = shape.ClosestPoint(point);
                    var away = point - surface;
                    if (away.sqrMagnitude > 1e-10f) normal = away.normalized;
                    point = surface;
                }
                hitInfo = new RaycastHit(c, point, normal, t);
                found = true;
            }
            return found;
        }
    }

    public struct Ray
    {
        readonly Vector3 rayOrigin;
        readonly Vector3 rayDirection;

        public Ray(Vector3 origin, Vector3 direction)
        {
            rayOrigin = origin;
            rayDirection = direction.normalized;
        }

        public Vector3 origin { get { return rayOrigin; } }

        public Vector3 direction { get { return rayDirection; } }
    }

    public struct RaycastHit
    {
        readonly Collider hitCollider;
        readonly Vector3 hitPoint;
        readonly Vector3 hitNormal;
        readonly float hitDistance;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            hitCollider = collider;
            hitPoint = point;
            hitNormal = normal;
            hitDistance = distance;
        }

        public Collider collider { get { return hitCollider; } }

        public Vector3 point { get { return hitPoint; } }

        public Vector3 normal { get { return hitNormal; } }

        public float distance { get { return hitDistance; } }

        /// <summary>As in Unity: the transform of the collider's Rigidbody when it has one, else the collider's.</summary>
        public Transform transform
        {
            get
            {
                if (hitCollider == null) return null;
                var rb = hitCollider.attachedRigidbody;
                return rb != null ? rb.transform : hitCollider.transform;
            }
        }
    }

    /// <summary>
    /// The physics world: the colliders and rigidbodies that exist (they register when created) and
    /// the fixed step (hung on Host.PhysicsStep) that moves the rigidbodies, keeps them out of other
    /// colliders and sends OnTriggerEnter/Stay/Exit and OnCollisionEnter/Stay/Exit.
    /// </summary>
    internal static class PhysicsWorld
    {
        /// <summary>How far a body is left inside what it rests on, so a resting contact stays a contact.</summary>
        const float Slop = 0.005f;

        static readonly List<Collider> colliders = new List<Collider>();
        static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        static Dictionary<(int, int), Contact> contacts = new Dictionary<(int, int), Contact>();

        static PhysicsWorld()
        {
            Host.PhysicsStep += Step;
            Host.ResetHooks += () => contacts.Clear();
        }

        internal static void Register(Collider c)
        {
            colliders.Add(c);
        }

        internal static void Register(Rigidbody rb)
        {
            bodies.Add(rb);
        }

        internal static List<Collider> LiveColliders(int layerMask)
        {
            colliders.RemoveAll(c => c.destroyed);
            var live = new List<Collider>();
            foreach (var c in colliders)
            {
                if (c.IsLive && (layerMask & (1 << c.gameObject.layer)) != 0) live.Add(c);
            }
            return live;
        }

        sealed class Contact
        {
            public Collider A;
            public Collider B;
            public bool Trigger;
            public Vector3 Point;
        }

        sealed class Entry
        {
            public Collider Collider;
            public Rigidbody Body;
            public Shape Shape;

            public bool Dynamic { get { return Body != null && !Body.isKinematic; } }
        }

        static void Step(float dt)
        {
            bodies.RemoveAll(b => b.destroyed);
            foreach (var rb in bodies.ToArray())
            {
                if (rb.IsLive) rb.Integrate(dt);
            }

            var entries = new List<Entry>();
            foreach (var c in LiveColliders(~0))
            {
                entries.Add(new Entry { Collider = c, Body = c.attachedRigidbody, Shape = c.WorldShape() });
            }

            // Moving bodies are pushed out of the solid colliders they went into, and lose the
            // speed that went into them.
            foreach (var a in entries)
            {
                if (!a.Dynamic || a.Collider.isTrigger) continue;
                foreach (var b in entries)
                {
                    if (b == a || b.Collider.isTrigger || b.Body == a.Body) continue;
                    if (!a.Shape.Bounds.Intersects(b.Shape.Bounds)) continue;
                    if (!Shape.Overlap(a.Shape, b.Shape, out var normal, out float depth) || depth <= Slop) continue;
                    var move = normal * ((depth - Slop) * (b.Dynamic ? 0.5f : 1f));
                    a.Body.transform.position += move;
                    foreach (var e in entries)
                    {
                        if (e.Body == a.Body) e.Shape = e.Shape.Moved(move);
                    }
                    float into = Vector3.Dot(a.Body.velocity, normal);
                    if (into < 0f) a.Body.velocity -= normal * into;
                }
            }

            // Pairs that touch now: a trigger with anything when one of them has a Rigidbody; two
            // solid colliders when one of them has a moving Rigidbody.
            var now = new Dictionary<(int, int), Contact>();
            for (int i = 0; i < entries.Count; i++)
            {
                var a = entries[i];
                if (a.Body == null) continue;
                for (int j = 0; j < entries.Count; j++)
                {
                    var b = entries[j];
                    if (j == i || (b.Body != null && j < i) || b.Body == a.Body) continue;
                    bool trigger = a.Collider.isTrigger || b.Collider.isTrigger;
                    if (!trigger && !a.Dynamic && !b.Dynamic) continue;
                    if (!a.Shape.Bounds.Intersects(b.Shape.Bounds)) continue;
                    if (!Shape.Overlap(a.Shape, b.Shape, out _, out _)) continue;
                    var contact = new Contact { A = a.Collider, B = b.Collider, Trigger = trigger };
                    if (!trigger) contact.Point = Shape.ContactPoint(a.Shape, b.Shape);
                    now[Key(a.Collider, b.Collider)] = contact;
                }
            }

            var before = contacts;
            contacts = now;
            foreach (var pair in now)
            {
                var c = pair.Value;
                Send(c.A, c.B, c.Trigger, before.ContainsKey(pair.Key) ? "Stay" : "Enter", c.Point);
            }
            foreach (var pair in before)
            {
                // As in Unity, a collider that was turned off, deactivated or destroyed leaves without an Exit.
                var c = pair.Value;
                if (now.ContainsKey(pair.Key) || !c.A.IsLive || !c.B.IsLive) continue;
                Send(c.A, c.B, c.Trigger, "Exit", Vector3.zero);
            }
        }

        static (int, int) Key(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        static void Send(Collider a, Collider b, bool trigger, string stage, Vector3 point)
        {
            var contactsAt = stage == "Exit" ? new ContactPoint[0] : new[] { new ContactPoint(point) };
            Deliver(a, b, trigger ? "OnTrigger" + stage : "OnCollision" + stage, trigger ? (object)b : new Collision(b, contactsAt));
            Deliver(b, a, trigger ? "OnTrigger" + stage : "OnCollision" + stage, trigger ? (object)a : new Collision(a, contactsAt));
        }

        /// <summary>
        /// To the scripts of the collider's object and of its Rigidbody's object; as in Unity, disabled
        /// scripts get physics messages too.
        /// </summary>
        static void Deliver(Collider self, Collider other, string message, object argument)
        {
            if (self.destroyed || other.destroyed) return;
            var targets = new List<GameObject> { self.gameObject };
            var rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) targets.Add(rb.gameObject);
            foreach (var go in targets)
            {
                foreach (var c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb && !mb.destroyed) Messages.Call(mb, message, argument);
                }
            }
        }
    }
}
