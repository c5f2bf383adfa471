using Mech.Data;

/// <summary>
/// One craftable part for the craft list: the part's data and its recipe.
/// </summary>
public class CraftItemData
{
    public EquippableAttachment EquippableAttachment { get; private set; }
    public CraftRequirement Requirement { get; private set; }

    public CraftItemData(EquippableAttachment attachment, CraftRequirement requirement)
    {
        EquippableAttachment = attachment;
        Requirement = requirement;
    }
}
