/*
 * Asset-menu skill data for a shield: base hit points that enhancements build on, a speed
 * multiplier, animation names for turning on and off, and an off-state icon.
 */
using System;
using UnityEngine;
using DraraVan;

namespace Mech.Data
{
    [System.Serializable, CreateAssetMenu(menuName = "Data/Skill/Data/Shield", fileName = "ShieldData")]
    public class ShieldSkillData : SkillDataSettings
    {
        //護盾血量(以此數值為基本，在算上强化值(enhance))
        public int MaxHitPoint;
        //護盾速率上升比率
        public float SpeedMultiply;
        //護盾打開動畫名稱
        public string ShieldAnimationName_On;
        //護盾關閉動畫名稱
        public string ShieldAnimationName_Off;

        public Sprite ShieldOffIcon;
    }
}
