// Stand-in for NWH Vehicle Physics (NWH.VehiclePhysics) and its wheel controller
// (NWH.WheelController3D): a plain stand-in that keeps the values set (input, speed limit, engine
// power, steering angles, rigidbody, gravity). The vehicle is not simulated: nothing drives the
// rigidbody, Speed is what the host sets, and a wheel is grounded unless the host says not.
using System.Collections.Generic;
using NWH.WheelController3D;
using UnityEngine;

namespace NWH.VehiclePhysics
{
    public class VehicleController : MonoBehaviour
    {
        public bool Active;
        public List<Axle> axles = new List<Axle>();
        /// <summary>The top speed, in m/s.</summary>
        public float speedLimiter;
        public VehicleInput input = new VehicleInput();
        public VehicleEngine engine = new VehicleEngine();
        public VehicleSteering steering = new VehicleSteering();
        [System.NonSerialized]
        Rigidbody vehicleRigidbody;

        /// <summary>The speed in m/s; host-facing setter (not simulated).</summary>
        public float Speed { get; set; }

        public void SetupRigidbody(Rigidbody rigidbody)
        {
            vehicleRigidbody = rigidbody;
        }
    }

    public class VehicleInput
    {
        public float Vertical { get; set; }
        public float Horizontal { get; set; }
    }

    public class VehicleEngine
    {
        public float maxPower;
    }

    public class VehicleSteering
    {
        public float lowSpeedAngle;
        public float highSpeedAngle;
    }

    public class Axle
    {
        public Wheel leftWheel = new Wheel();
        public Wheel rightWheel = new Wheel();
    }

    public class Wheel
    {
        public WheelController wheelController;

        /// <summary>Host-facing setter: the wheel is not simulated, it stands on the ground unless the host says not.</summary>
        public bool IsGrounded { get; set; } = true;

        public Transform ControllerTransform
        {
            get { return wheelController != null ? wheelController.transform : null; }
        }
    }
}

namespace NWH.WheelController3D
{
    public class WheelController : MonoBehaviour
    {
        /// <summary>The wheel's model (its visual object).</summary>
        public GameObject Visual;
        public Vector3 ManagedGravity;
        [System.NonSerialized]
        Rigidbody parentRigidbody;

        public void SetupRigidbody(Rigidbody rigidbody)
        {
            parentRigidbody = rigidbody;
        }
    }
}
