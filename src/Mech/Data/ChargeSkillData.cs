/*
 * Asset-menu skill data holding a charge force (default 60), a charge time (default 0.3) and the
 * Unity ForceMode to apply it with.
 */
using System;
using UnityEngine;
using DraraVan;

namespace Mech.Data
{
    [System.Serializable, CreateAssetMenu(menuName = "Data/Skill/Data/Charge", fileName = "ChargeData")]
    public class ChargeSkillData : SkillDataSettings
    {
        public float ChargeForce = 60f;
        public float ChargeTime = 0.3f;

        public ForceMode ForceMode;
    }
}
