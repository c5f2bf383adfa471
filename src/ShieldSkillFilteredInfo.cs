using System.Collections.Generic;
using Mech.Data;
using UnityEngine;

public class ShieldSkillFilteredInfo : SkillFilteredInfoBase
{
	public SkillStat[] GetSkillStats(SkillDataSettings settings)
	{
		var imageProperties = new List<SkillStat>();
		ShieldSkillData targetSettings = (ShieldSkillData)settings;

		// These two rows set no Icon, unlike the duration rows of other skills.
		imageProperties.Add(new SkillStat()
		{
			Name = "SHIELD ARMOR",
			Value = targetSettings.MaxHitPoint,
			AddPositiveSymbol = false
		});
		imageProperties.Add(new SkillStat()
		{
			Name = "SPEED MULTIPLY",
			Value = (targetSettings.SpeedMultiply - 1) * 100,
			Unit = "%",
			AddPositiveSymbol = true
		});

		return imageProperties.ToArray();
	}
}
