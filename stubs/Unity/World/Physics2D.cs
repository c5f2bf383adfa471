// Stand-in for Unity: 2D physics as far as the hangar's drag and drop needs it: box colliders in the
// XY plane and Physics2D.Raycast over them, computed for real. As in Unity, a ray with no direction
// finds the collider under its origin, and a ray that starts inside a collider hits it at distance 0.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        static readonly List<Collider2D> all = new List<Collider2D>();

        internal Collider2D()
        {
            all.Add(this);
        }

        internal static List<Collider2D> Live()
        {
            all.RemoveAll(c => c.destroyed);
            var live = new List<Collider2D>();
            foreach (var c in all)
            {
                if (c.enabled && c.owner != null && c.owner.sceneData != null && c.owner.sceneData.IsLoaded && c.owner.activeInHierarchy) live.Add(c);
            }
            return live;
        }

        /// <summary>Where the 2D ray (origin and direction in world XY) enters the collider, within distance.</summary>
        internal abstract bool Ray(Vector2 origin, Vector2 direction, float distance, out float hitDistance);
    }

    public class BoxCollider2D : Collider2D
    {
        /// <summary>Set by the host as the inspector would.</summary>
        public Vector2 offset { get; set; }

        /// <summary>Set by the host as the inspector would.</summary>
        public Vector2 size { get; set; } = new Vector2(1f, 1f);

        internal override bool Ray(Vector2 origin, Vector2 direction, float distance, out float hitDistance)
        {
            hitDistance = 0f;
            var t = transform;
            var o = t.InverseTransformPoint(new Vector3(origin.x, origin.y, t.position.z));
            var v = t.InverseTransformVector(new Vector3(direction.x, direction.y, 0f));
            float worldPerLocal = v.magnitude > 1e-9f ? direction.magnitude / v.magnitude : 1f;
            var min = offset - new Vector2(Math.Abs(size.x), Math.Abs(size.y)) * 0.5f;
            var max = offset + new Vector2(Math.Abs(size.x), Math.Abs(size.y)) * 0.5f;
            float tMin = 0f, tMax = float.PositiveInfinity;
            for (int i = 0; i < 2; i++)
            {
                float lo = i == 0 ? min.x : min.y, hi = i == 0 ? max.x : max.y;
                if (Math.Abs(v[i]) < 1e-9f)
                {
                    if (o[i] < lo || o[i] > hi) return false;
                    continue;
                }
                float t1 = (lo - o[i]) / v[i], t2 = (hi - o[i]) / v[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                tMin = Math.Max(tMin, t1);
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            hitDistance = tMin * worldPerLocal;
            return hitDistance <= distance;
        }
    }

    public struct RaycastHit2D
    {
        readonly Collider2D hitCollider;

        internal RaycastHit2D(Collider2D collider)
        {
            hitCollider = collider;
        }

        public Collider2D collider { get { return hitCollider; } }

        public Transform transform { get { return hitCollider != null ? hitCollider.transform : null; } }
    }

    public static class Physics2D
    {
        /// <summary>Every layer but "Ignore Raycast".</summary>
        const int DefaultRaycastLayers = ~(1 << 2);

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
        {
            var dir = direction.normalized;
            Collider2D nearest = null;
            float best = float.PositiveInfinity;
            foreach (var c in Collider2D.Live())
            {
                if ((DefaultRaycastLayers & (1 << c.gameObject.layer)) == 0) continue;
                if (c.Ray(origin, dir, distance, out float d) && d < best)
                {
                    best = d;
                    nearest = c;
                }
            }
            return new RaycastHit2D(nearest);
        }
    }
}
