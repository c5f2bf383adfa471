/*
 * Lets the tutorial advance only for a craft item that has an equippable attachment and whose
 * level requirement does not exceed the player's level.
 */
using UnityEngine;

public class SelectCraftExtraProcess : ITutorialExtraProcess
{
    public int TargetStep { get; set; }

    public SelectCraftExtraProcess(int targetStep = -1)
    {
        this.TargetStep = targetStep;
    }

    public bool CheckExtraCondition(GameObject obj)
    {
        CraftItem target = obj.GetComponent<CraftItem>();
        if (target.GetEquippableAttachment() == null)
        {
            return false;
        }

        if (target.GetRequirement().LevelRequirement > GameMain.Instance.Player.Level)
        {
            return false;
        }
        return true;
    }
}
