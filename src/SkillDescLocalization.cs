/*
 * Returns a fixed English description for a skill by exact, case-sensitive name match. The class
 * is a MonoBehaviour, but the method is static and uses no instance state, so it can be called
 * without a component in the scene.
 */
using Mech.Data;
using UnityEngine;

public class SkillDescLocalization : MonoBehaviour
{
	public static string GetLocalization(string skillName)
	{
		if (skillName == "Jump")
		{
			return
				"Rocket boosted jump ability that allows your vehicle to propel vertically like a giant jumping plumber.";
		}
		else if (skillName == "Speed Up")
		{
			return
				"Increase move speed from an injection of nitrous oxide directly into your system engine.";
		}
		else if (skillName == "Shield")
		{
			return
				"Retractable shield provides additional protection. Once activated, the shield will absorb all frontal attacks to the vehicle chassis at the cost of reduced move speed.";
		}
		else if (skillName == "Charge")
		{
			return
				"A burst of inertial energy that generates a dash force for your vehicle.";
		}
		else if (skillName == "Cloak")
		{
			return "Active Camouflage projection hides your visual position from all enemies. While activated, any vehicle damage taken will immediately disable the camouflage.";
		}

		// Any other name, including a different casing such as "jump" or "cloak", yields an empty
		// string rather than null.
		return string.Empty;
	}
}
