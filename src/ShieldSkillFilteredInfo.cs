/*
 * Builds the shield skill's two stats: its maximum hit points shown as armor, and its speed
 * multiplier shown as a signed percentage change.
 */
using System.Collections.Generic;
using Mech.Data;
using UnityEngine;

public class ShieldSkillFilteredInfo : SkillFilteredInfoBase
{
	public SkillStat[] GetSkillStats(SkillDataSettings settings)
	{
		var stats = new List<SkillStat>();
		ShieldSkillData targetSettings = (ShieldSkillData)settings;

		stats.Add(new SkillStat()
		{
			Name = "SHIELD ARMOR",
			Value = targetSettings.MaxHitPoint,
			AddPositiveSymbol = false
		});
		// A multiplier of 0.8 becomes (0.8 - 1) * 100 = -20, shown as -20%.
		stats.Add(new SkillStat()
		{
			Name = "SPEED MULTIPLY",
			Value = (targetSettings.SpeedMultiply - 1) * 100,
			Unit = "%",
			AddPositiveSymbol = true
		});

		return stats.ToArray();
	}
}
