/*
 * Asset-menu skill data for radar jamming, holding only a duration value.
 */
using System;
using UnityEngine;
using DraraVan;

namespace Mech.Data
{
    [System.Serializable, CreateAssetMenu(menuName = "Data/Skill/Data/RadarJamming", fileName = "RadarJammingData")]
    public class RadarJammingSkillData : SkillDataSettings
    {
        public float Duration;
    }
}
