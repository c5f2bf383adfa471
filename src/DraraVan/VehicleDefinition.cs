/*
 * Vehicle settings on the model: size, rigidbody setup, control style, camera height and an
 * optional animator controller.
 */
using UnityEngine;

namespace DraraVan
{
    public enum RigidbodyType { ForceVelocity, AntiSkid, AdvanceRotation, NextGenNitroMod }

    public enum VehicleControlStyle
    {
        Car, Mech, Tank, Boat, Heli, Plane
    }

    public class VehicleDefinition : MonoBehaviour
    {
        /// <summary>
        /// Read-only view of the serialized size.
        /// </summary>
        public Vector3 Size { get { return _size; } }
        [SerializeField]
        private Vector3 _size = Vector3.one;
        public RigidbodySetup Rigidbody;
        public VehicleControlStyle ControlStyle;

        public float CameraHeight = 16;
                
        public RuntimeAnimatorController OverrideController;
    }
}
