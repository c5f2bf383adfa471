// Stand-in for Unity: the 3D colliders (boxes and spheres, computed for real) and the contact data
// the physics messages carry (Collision, ContactPoint).
using System;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        internal Collider()
        {
            PhysicsWorld.Register(this);
        }

        public bool enabled { get; set; } = true;

        /// <summary>Set by the host as the inspector would: a trigger reports overlaps instead of colliding.</summary>
        public bool isTrigger { get; set; }

        /// <summary>The Rigidbody on this object or its nearest parent that has one (Unity's attachedRigidbody).</summary>
        internal Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var rb = t.gameObject.GetComponent(typeof(Rigidbody)) as Rigidbody;
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        /// <summary>On, on an active object in a loaded scene: what the physics queries and the step see.</summary>
        internal bool IsLive
        {
            get
            {
                return !destroyed && enabled && owner != null && owner.sceneData != null && owner.sceneData.IsLoaded && owner.activeInHierarchy;
            }
        }

        internal abstract Shape WorldShape();
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        /// <summary>Set by the host as the inspector would.</summary>
        public Vector3 size { get; set; } = Vector3.one;

        internal override Shape WorldShape()
        {
            var t = transform;
            var s = t.lossyScale;
            var extents = new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), Math.Abs(size.z * s.z)) * 0.5f;
            return Shape.Box(t.TransformPoint(center), t.rotation, extents);
        }
    }

    public class SphereCollider : Collider
    {
        /// <summary>Set by the host as the inspector would.</summary>
        public Vector3 center { get; set; }

        /// <summary>Set by the host as the inspector would.</summary>
        public float radius { get; set; } = 0.5f;

        internal override Shape WorldShape()
        {
            var t = transform;
            var s = t.lossyScale;
            float scale = Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            return Shape.Sphere(t.TransformPoint(center), Math.Abs(radius) * scale);
        }
    }

    public struct ContactPoint
    {
        readonly Vector3 contactPoint;

        internal ContactPoint(Vector3 point)
        {
            contactPoint = point;
        }

        public Vector3 point { get { return contactPoint; } }
    }

    /// <summary>What OnCollision* receive: the other collider, its object, and where they touch.</summary>
    public class Collision
    {
        readonly Collider other;
        readonly ContactPoint[] contactPoints;

        internal Collision(Collider other, ContactPoint[] contacts)
        {
            this.other = other;
            contactPoints = contacts;
        }

        public Collider collider { get { return other; } }

        /// <summary>The object of the other body's Rigidbody, or of its collider when it has none.</summary>
        public GameObject gameObject
        {
            get
            {
                var rb = other.attachedRigidbody;
                return rb != null ? rb.gameObject : other.gameObject;
            }
        }

        public ContactPoint[] contacts { get { return contactPoints; } }
    }

    /// <summary>A collider in world space: an oriented box (half sizes along its own axes) or a sphere.</summary>
    internal struct Shape
    {
        public bool IsSphere;
        public Vector3 Center;
        public Quaternion Rotation;
        public Vector3 Extents;
        public float Radius;
        public Bounds Bounds;

        public static Shape Box(Vector3 center, Quaternion rotation, Vector3 extents)
        {
            var ax = rotation * Vector3.right;
            var ay = rotation * Vector3.up;
            var az = rotation * Vector3.forward;
            var world = new Vector3(
                Math.Abs(ax.x) * extents.x + Math.Abs(ay.x) * extents.y + Math.Abs(az.x) * extents.z,
                Math.Abs(ax.y) * extents.x + Math.Abs(ay.y) * extents.y + Math.Abs(az.y) * extents.z,
                Math.Abs(ax.z) * extents.x + Math.Abs(ay.z) * extents.y + Math.Abs(az.z) * extents.z);
            return new Shape { Center = center, Rotation = rotation, Extents = extents, Bounds = new Bounds(center, world * 2f) };
        }

        public static Shape Sphere(Vector3 center, float radius)
        {
            return new Shape { IsSphere = true, Center = center, Rotation = Quaternion.identity, Radius = radius, Bounds = new Bounds(center, Vector3.one * (radius * 2f)) };
        }

        public Shape Moved(Vector3 offset)
        {
            var s = this;
            s.Center += offset;
            var b = s.Bounds;
            b.center += offset;
            s.Bounds = b;
            return s;
        }

        Vector3 ToLocal(Vector3 world)
        {
            return Quaternion.Inverse(Rotation) * (world - Center);
        }

        /// <summary>The point of the shape nearest to p (p itself when inside).</summary>
        public Vector3 ClosestPoint(Vector3 p)
        {
            if (IsSphere)
            {
                var d = p - Center;
                return d.magnitude <= Radius ? p : Center + d.normalized * Radius;
            }
            var l = ToLocal(p);
            var c = new Vector3(Mathf.Clamp(l.x, -Extents.x, Extents.x), Mathf.Clamp(l.y, -Extents.y, Extents.y), Mathf.Clamp(l.z, -Extents.z, Extents.z));
            return Center + Rotation * c;
        }

        /// <summary>
        /// Where a ray (unit direction) first enters the shape grown by inflate, within maxDistance.
        /// A ray that starts inside finds nothing, as in Unity.
        /// </summary>
        public bool Ray(Vector3 origin, Vector3 direction, float maxDistance, float inflate, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            if (IsSphere)
            {
                float r = Radius + inflate;
                var m = origin - Center;
                float b = Vector3.Dot(m, direction);
                float c = Vector3.Dot(m, m) - r * r;
                if (c <= 0f) return false;
                float disc = b * b - c;
                if (disc < 0f) return false;
                float t = -b - MathF.Sqrt(disc);
                if (t < 0f || t > maxDistance) return false;
                distance = t;
                normal = (origin + direction * t - Center).normalized;
                return true;
            }
            var o = ToLocal(origin);
            var v = Quaternion.Inverse(Rotation) * direction;
            var e = Extents + Vector3.one * inflate;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(v[i]) < 1e-9f)
                {
                    if (o[i] < -e[i] || o[i] > e[i]) return false;
                    continue;
                }
                float t1 = (-e[i] - o[i]) / v[i], t2 = (e[i] - o[i]) / v[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tMin)
                {
                    tMin = t1;
                    axis = i;
                }
                if (t2 < tMax) tMax = t2;
                if (tMin > tMax) return false;
            }
            if (axis < 0 || tMin < 0f || tMin > maxDistance) return false;
            var n = Vector3.zero;
            n[axis] = v[axis] > 0f ? -1f : 1f;
            distance = tMin;
            normal = Rotation * n;
            return true;
        }

        /// <summary>Whether a and b overlap; normal points from b towards a, depth is how far they go into each other.</summary>
        public static bool Overlap(Shape a, Shape b, out Vector3 normal, out float depth)
        {
            normal = Vector3.up;
            depth = 0f;
            if (a.IsSphere && b.IsSphere)
            {
                var d = a.Center - b.Center;
                float dist = d.magnitude;
                depth = a.Radius + b.Radius - dist;
                if (depth <= 0f) return false;
                if (dist > 1e-6f) normal = d / dist;
                return true;
            }
            if (a.IsSphere) return SphereBox(a, b, out normal, out depth);
            if (b.IsSphere)
            {
                bool hit = SphereBox(b, a, out normal, out depth);
                normal = -normal;
                return hit;
            }
            return BoxBox(a, b, out normal, out depth);
        }

        static bool SphereBox(Shape sphere, Shape box, out Vector3 normal, out float depth)
        {
            normal = Vector3.up;
            var l = box.ToLocal(sphere.Center);
            bool inside = Math.Abs(l.x) <= box.Extents.x && Math.Abs(l.y) <= box.Extents.y && Math.Abs(l.z) <= box.Extents.z;
            if (!inside)
            {
                var d = sphere.Center - box.ClosestPoint(sphere.Center);
                float dist = d.magnitude;
                depth = sphere.Radius - dist;
                if (depth <= 0f) return false;
                normal = d / dist;
                return true;
            }
            int axis = 0;
            float least = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float pen = box.Extents[i] - Math.Abs(l[i]);
                if (pen < least)
                {
                    least = pen;
                    axis = i;
                }
            }
            var n = Vector3.zero;
            n[axis] = l[axis] < 0f ? -1f : 1f;
            normal = box.Rotation * n;
            depth = least + sphere.Radius;
            return true;
        }

        /// <summary>Separating axis test of two oriented boxes; the axis of least overlap gives the normal.</summary>
        static bool BoxBox(Shape a, Shape b, out Vector3 normal, out float depth)
        {
            normal = Vector3.up;
            depth = float.PositiveInfinity;
            var axesA = new[] { a.Rotation * Vector3.right, a.Rotation * Vector3.up, a.Rotation * Vector3.forward };
            var axesB = new[] { b.Rotation * Vector3.right, b.Rotation * Vector3.up, b.Rotation * Vector3.forward };
            var between = a.Center - b.Center;
            for (int k = 0; k < 15; k++)
            {
                Vector3 axis;
                if (k < 3) axis = axesA[k];
                else if (k < 6) axis = axesB[k - 3];
                else axis = Vector3.Cross(axesA[(k - 6) / 3], axesB[(k - 6) % 3]);
                float len = axis.magnitude;
                if (len < 1e-5f) continue;
                axis /= len;
                float ra = 0f, rb = 0f;
                for (int i = 0; i < 3; i++)
                {
                    ra += a.Extents[i] * Math.Abs(Vector3.Dot(axesA[i], axis));
                    rb += b.Extents[i] * Math.Abs(Vector3.Dot(axesB[i], axis));
                }
                float dist = Vector3.Dot(between, axis);
                float overlap = ra + rb - Math.Abs(dist);
                if (overlap <= 0f) return false;
                if (overlap < depth - 1e-6f)
                {
                    depth = overlap;
                    normal = dist < 0f ? -axis : axis;
                }
            }
            return true;
        }

        /// <summary>A point where a and b touch, for the contacts of a Collision.</summary>
        public static Vector3 ContactPoint(Shape a, Shape b)
        {
            var onB = b.ClosestPoint(a.Center);
            var onA = a.ClosestPoint(onB);
            return (onA + onB) * 0.5f;
        }
    }
}
