using System;

/// <summary>
/// One entry of a price or recipe: ids below 1000 are currencies (1 Metal, 2 Gems), the rest
/// inventory items.
/// </summary>
[Serializable]
public class CraftRequirementItem
{
    public int ID;
    public int Amount;
}
