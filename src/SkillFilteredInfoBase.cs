using Mech.Data;

/// <summary>
/// Base of the per-skill stat sheets. VehicleDetailSkillPage finds the sheet of a skill by name,
/// "&lt;SkillScriptName&gt;FilteredInfo" in the global namespace, creates it with its public
/// parameterless constructor and calls GetSkillStats on that type by reflection. Each sheet declares
/// its own public GetSkillStats(SkillDataSettings); a sheet that declares none falls back to this
/// one and shows no stats.
/// </summary>
public abstract class SkillFilteredInfoBase
{
    /// <summary>
    /// Null means the skill has no stat rows.
    /// </summary>
    public virtual SkillStat[] GetSkillStats(SkillDataSettings settings)
    {
        return null;
    }
}
