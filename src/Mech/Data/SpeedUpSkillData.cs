/*
 * Asset-menu skill data for a speed boost: a multiplier that should exceed 1 and a duration in
 * seconds.
 */
using System;
using UnityEngine;
using DraraVan;

namespace Mech.Data
{
    [System.Serializable, CreateAssetMenu(menuName = "Data/Skill/Data/SpeedUp", fileName = "SpeedUpData")]
    public class SpeedUpSkillData : SkillDataSettings
    {
        //加速值 (>1)
        public float SpeedUpValue;
        //發動時間 by秒
        public float Duration;
    }
}
