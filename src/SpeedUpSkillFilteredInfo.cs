/*
 * Builds the speed-up skill's stats: the speed multiplier as a signed percentage change, then the
 * duration in seconds with its icon.
 */
using System.Collections.Generic;
using Mech.Data;
using UnityEngine;

public class SpeedUpSkillFilteredInfo : SkillFilteredInfoBase
{
	public SkillStat[] GetSkillStats(SkillDataSettings settings)
	{
		var stats = new List<SkillStat>();
		SpeedUpSkillData targetSettings = (SpeedUpSkillData)settings;

		// SpeedUpValue 1.5 gives (1.5 - 1) * 100 = 50, shown with a plus sign. This entry has no
		// icon, unlike the duration entry.
		stats.Add(new SkillStat()
		{
			Name = "SPEED MULTIPLY",
			Value = (targetSettings.SpeedUpValue - 1) * 100,
			Unit = "%",
			AddPositiveSymbol = true
		});

		SkillStat durationStat = new SkillStat();
		durationStat.Name = "DURATION";
		durationStat.Value = targetSettings.Duration;
		durationStat.Unit = "s";
		durationStat.Icon = UIController.Instance.GetAttachmentPropertyIcon(durationStat.Name.ToLower());
		durationStat.AddPositiveSymbol = false;
		stats.Add(durationStat);

		return stats.ToArray();
	}
}
