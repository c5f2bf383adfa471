/*
 * Asset-menu skill data holding a jump force, default 34500, and the Unity ForceMode it uses.
 */
using System;
using UnityEngine;
using DraraVan;

namespace Mech.Data
{
    [System.Serializable, CreateAssetMenu(menuName = "Data/Skill/Data/Jump", fileName = "JumpData")]
    public class JumpSkillData : SkillDataSettings
    {
        public float ForceValue = 34500f;
        public ForceMode ForceMode;
    }
}
