/*
 * Weapon attachment asset that pairs a MechWeaponType with a GunSpec. At build time
 * SetupReferenceSpec stores the shared spec. On Awake a copy of it is made into Spec, so runtime
 * changes to Spec never touch the shared asset.
 */
using System;
using DraraVan;
using UnityEngine;

namespace Mech.Data
{
    [Serializable, CreateAssetMenu(menuName = "Data/Weapon", fileName = "Weapon")]
    public class WeaponAttachment : EquippableAttachment
    {
        public MechWeaponType WeaponType;
        [HideInInspector] public int WeaponSubType;

        [SerializeField] private GunSpec referenceSpec;
        [HideInInspector] public GunSpec Spec;

        private void Awake()
        {
            if (referenceSpec != null)
            {
                Spec = Instantiate(referenceSpec);
            }
        }

        /// <summary>
        /// 只有在build時use for初始化(由PrefabSpecHelper使用)
        /// </summary>
        /// <param name="spec"></param>
        public void SetupReferenceSpec(GunSpec spec)
        {
            referenceSpec = spec;
        }
    }
}
