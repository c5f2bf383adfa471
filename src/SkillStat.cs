using UnityEngine;

/// <summary>
/// One row of a skill's stat sheet, shown by SkillInfo: Value followed by Unit, with a "+" in front
/// of positive values when AddPositiveSymbol is set. Icon may be null, which hides the row's icon.
/// </summary>
public class SkillStat
{
    public string Name;
    public float Value;
    public string Unit = string.Empty;
    public Sprite Icon;
    public bool AddPositiveSymbol;
}
