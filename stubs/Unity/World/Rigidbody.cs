// Stand-in for Unity: Rigidbody, moved for real on each fixed step by gravity, its velocity and the
// forces added since the last step (linear drag, rotation frozen per axis). Its rotation is kept
// simple: a torque turns it as if its inertia were its mass on every axis.
using System;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64
    }

    public enum RigidbodyInterpolation
    {
        None = 0,
        Interpolate = 1
    }

    public enum CollisionDetectionMode
    {
        Discrete = 0
    }

    public class Rigidbody : Component
    {
        const float MaxAngularVelocity = 7f;

        [NonSerialized] Vector3 linearVelocity;
        [NonSerialized] Vector3 angularVelocity;
        // what the forces added since the last step will do: per second, and at once
        [NonSerialized] Vector3 pendingAcceleration;
        [NonSerialized] Vector3 pendingVelocityChange;
        [NonSerialized] Vector3 pendingAngularAcceleration;
        [NonSerialized] Vector3 pendingAngularVelocityChange;

        internal Rigidbody()
        {
            PhysicsWorld.Register(this);
        }

        public Vector3 velocity
        {
            get { return linearVelocity; }
            set { linearVelocity = value; }
        }

        public float mass { get; set; } = 1f;

        public float drag { get; set; }

        public float angularDrag { get; set; } = 0.05f;

        public bool useGravity { get; set; } = true;

        public bool isKinematic { get; set; }

        public RigidbodyConstraints constraints { get; set; }

        public RigidbodyInterpolation interpolation { get; set; }

        public CollisionDetectionMode collisionDetectionMode { get; set; }

        /// <summary>In the body's own space.</summary>
        public Vector3 centerOfMass { get; set; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: pendingAcceleration += force / mass; break;
                case ForceMode.Acceleration: pendingAcceleration += force; break;
                case ForceMode.Impulse: pendingVelocityChange += force / mass; break;
                case ForceMode.VelocityChange: pendingVelocityChange += force; break;
            }
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: pendingAngularAcceleration += torque / mass; break;
                case ForceMode.Acceleration: pendingAngularAcceleration += torque; break;
                case ForceMode.Impulse: pendingAngularVelocityChange += torque / mass; break;
                case ForceMode.VelocityChange: pendingAngularVelocityChange += torque; break;
            }
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - transform.TransformPoint(centerOfMass), force), mode);
        }

        /// <summary>
        /// Pushes the body away from the blast centre (lowered by upwardsModifier for the direction),
        /// fading to nothing at explosionRadius; a radius of 0 reaches any distance at full force.
        /// </summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            var body = transform.TransformPoint(centerOfMass);
            float distance = Vector3.Distance(body, explosionPosition);
            if (explosionRadius > 0f && distance > explosionRadius) return;
            float strength = explosionRadius > 0f ? explosionForce * (1f - distance / explosionRadius) : explosionForce;
            var direction = (body - (explosionPosition - Vector3.up * upwardsModifier)).normalized;
            AddForce(direction * strength, mode);
        }

        internal bool IsLive
        {
            get { return !destroyed && owner != null && owner.sceneData != null && owner.sceneData.IsLoaded && owner.activeInHierarchy; }
        }

        /// <summary>One fixed step: the forces and gravity change the velocities, which move the body.</summary>
        internal void Integrate(float dt)
        {
            if (!isKinematic)
            {
                var gravity = useGravity ? Physics.gravity : Vector3.zero;
                linearVelocity += (gravity + pendingAcceleration) * dt + pendingVelocityChange;
                linearVelocity *= Math.Max(0f, 1f - drag * dt);
                angularVelocity += pendingAngularAcceleration * dt + pendingAngularVelocityChange;
                angularVelocity *= Math.Max(0f, 1f - angularDrag * dt);
                if ((constraints & RigidbodyConstraints.FreezeRotationX) != 0) angularVelocity.x = 0f;
                if ((constraints & RigidbodyConstraints.FreezeRotationY) != 0) angularVelocity.y = 0f;
                if ((constraints & RigidbodyConstraints.FreezeRotationZ) != 0) angularVelocity.z = 0f;
                if (angularVelocity.magnitude > MaxAngularVelocity) angularVelocity = angularVelocity.normalized * MaxAngularVelocity;

                var t = transform;
                t.position += linearVelocity * dt;
                float angle = angularVelocity.magnitude * dt * Mathf.Rad2Deg;
                if (angle > 1e-6f) t.rotation = Quaternion.AngleAxis(angle, angularVelocity.normalized) * t.rotation;
            }
            pendingAcceleration = pendingVelocityChange = pendingAngularAcceleration = pendingAngularVelocityChange = Vector3.zero;
        }
    }
}
