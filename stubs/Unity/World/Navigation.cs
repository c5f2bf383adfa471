// Stand-in for Unity: navigation. There is no baked navmesh: the whole world counts as one, and a
// NavMeshAgent walks straight to its destination at its speed each frame, turning to face where it goes.
using System;

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        [NonSerialized] Vector3 target;
        [NonSerialized] bool hasTarget;
        [NonSerialized] Vector3 currentVelocity;

        public float speed { get; set; } = 3.5f;

        public float stoppingDistance { get; set; }

        public bool autoBraking { get; set; } = true;

        public int agentTypeID { get; set; }

        public float radius { get; set; } = 0.5f;

        public float height { get; set; } = 2f;

        public Vector3 velocity { get { return currentVelocity; } }

        public bool SetDestination(Vector3 target)
        {
            this.target = target;
            hasTarget = true;
            return true;
        }

        void Update()
        {
            currentVelocity = Vector3.zero;
            if (!hasTarget || Time.deltaTime <= 0f) return;
            var t = transform;
            var toTarget = target - t.position;
            float remaining = toTarget.magnitude - stoppingDistance;
            if (remaining <= 1e-4f) return;
            var direction = toTarget.normalized;
            var step = direction * Math.Min(speed * Time.deltaTime, remaining);
            t.position += step;
            currentVelocity = step / Time.deltaTime;
            var flat = new Vector3(direction.x, 0f, direction.z);
            if (flat.sqrMagnitude > 1e-8f) t.rotation = Quaternion.LookRotation(flat);
        }

        void OnDisable()
        {
            // As in Unity, a disabled agent drops its path.
            hasTarget = false;
            currentVelocity = Vector3.zero;
        }
    }

    public class NavMeshObstacle : Behaviour
    {
        public Vector3 size { get; set; } = Vector3.one;

        public Vector3 center { get; set; }
    }
}
