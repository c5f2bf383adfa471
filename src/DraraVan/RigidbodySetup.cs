/*
 * Serializable rigidbody settings: mass, drag values, a center-of-mass offset and the rotation
 * axes to freeze.
 */
using UnityEngine;
using System;

namespace DraraVan
{
    [Serializable]
    public struct RigidbodySetup
    {
        public float Mass;
        public float Drag;
        public float AngularDrag;
        public Vector3 CenterOfMassOffset;
        public XYZSelections PhysicsRotationFrezzes;
    }
}
