/*
 * Stat provider for the charge skill that returns null rather than a list of stats.
 */
using Mech.Data;
using UnityEngine;

public class ChargeSkillFilteredInfo : SkillFilteredInfoBase
{
	public SkillStat[] GetSkillStats(SkillDataSettings settings)
	{
		return null;
	}
}
