/*
 * Contract for mech skills: Setup once with the skill data, Cast with a time adjustment, and
 * TryStopSkill to end early, with IsUsing showing an active effect.
 */
using UnityEngine;
using Mech.Data;

namespace DraraVan
{
    public abstract class MechSkill : MonoBehaviour
    {
        public bool IsUsing;

        public abstract void Setup(PlayerMech playerMech, SkillDataSettings settings, bool isMainPlayer);
        public abstract void Cast(float reduceTime);
        public abstract void TryStopSkill();
    }

    public abstract class AntiTargetedSkill : MechSkill
    {

    }
}
