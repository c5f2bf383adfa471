/*
 * Odin-serialized asset for one crafting entry: its ID, required level, availability flag and
 * array of required items.
 */
using UnityEngine;
using Sirenix.OdinInspector;
[ShowOdinSerializedPropertiesInInspector]
[CreateAssetMenu(menuName = "Data/Craft", fileName = "Requirement")]

public class CraftRequirement : Sirenix.OdinInspector.SerializedScriptableObject
{
    public int ID;
    public int LevelRequirement;
    public bool Available;

    public CraftRequirementItem[] RequirementItmes;
}
