/*
 * Applies gravity to Target as a fixed acceleration each physics step in place of Unity's built-in
 * gravity. CarControl also gives the same vector to the wheel controllers.
 */
using UnityEngine;

namespace DraraVan
{
    public class ManualGravity : MonoBehaviour
    {
        public Rigidbody Target;
        public Vector3 ManagedGravity { get; private set; }
        public float GravityScaler = 1f;
        private bool isDisabledRigidbody;

        void Awake()
        {
            // Calculated once in Awake, so changing GravityScaler or Physics.gravity later has no
            // effect.
            this.ManagedGravity = Physics.gravity * this.GravityScaler;
        }
        private void FixedUpdate()
        {
            // Kinematic bodies ignore forces, so they are skipped.
            if (this.Target == null || this.Target.isKinematic)
            {
                return;
            }
            if (!this.isDisabledRigidbody && this.Target.useGravity)
            {
                // Built-in gravity is turned off so that it is not applied on top of this force.
                this.Target.useGravity = false;
            }
            // Acceleration mode ignores mass, matching how built-in gravity works.
            this.Target.AddForce(this.ManagedGravity, ForceMode.Acceleration);
        }
    }
}
