/*
 * Base ScriptableObject the skill data assets derive from, holding a skill script name.
 */
using UnityEngine;

namespace Mech.Data
{
    public class SkillDataSettings : ScriptableObject
    {
        public string SkillScriptName;
    }
}
