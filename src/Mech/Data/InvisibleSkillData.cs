/*
 * Asset-menu skill data for invisibility, holding a duration in seconds and a Material reference.
 */
using System;
using UnityEngine;
using DraraVan;

namespace Mech.Data
{
    [System.Serializable, CreateAssetMenu(menuName = "Data/Skill/Data/Invisible", fileName = "InvisibleData")]
    public class InvisibleSkillData : SkillDataSettings
    {
        //隱形持續時間 by秒
        public float Duration;
        public Material Material;
    }
}
