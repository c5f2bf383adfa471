/*
 * Asset-menu definition of one vehicle skill: its name, icon, cooldown and a list of
 * SkillDataSettings assets; MechVehicle references one through VehicleSkill.
 */
using System;
using UnityEngine;
using DraraVan;

namespace Mech.Data
{
    [System.Serializable, CreateAssetMenu(menuName = "Data/Skill/SkillSettings", fileName = "SkillSettings")]
    public class VehicleSkillSettins : ScriptableObject
    {
        public string SkillName;
        public Sprite Icon;
        public SkillDataSettings[] SkillDatas;

        //冷卻時間
        public float Cooldown;
    }
}
