/*
 * Pairs an enhancement kind with the weapon type it targets. Value is read as a real amount or a
 * percentage depending on Type.
 */
using System;

namespace Mech.Data
{
    [Serializable]
    public struct EnhanceAttribute
    {
        public EnhanceType Enhance;
        public MechWeaponType TargetType;
        public float Value;
        /// <summary>
        /// This is Mech.Data.ValueType, which here takes precedence over System.ValueType.
        /// </summary>
        public ValueType Type;
    }

    public enum EnhanceType
    {
        None,
        ATK,
        MaxArmor,
        Ammo,
        ReloadTime,
        ExplosionDamage,
        WalkSpeed,
    }
}
