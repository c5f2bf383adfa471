/*
 * Builds the radar jamming skill's stat list: one DURATION entry in seconds, its icon looked up by
 * the lowercased name, shown without a plus sign.
 */
using System.Collections.Generic;
using Mech.Data;
using UnityEngine;

public class RadarJammingSkillFilteredInfo : SkillFilteredInfoBase
{
	public SkillStat[] GetSkillStats(SkillDataSettings settings)
	{
		var stats = new List<SkillStat>();
		// The cast throws InvalidCastException if settings holds another skill's data type.
		RadarJammingSkillData targetSettings = (RadarJammingSkillData)settings;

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
