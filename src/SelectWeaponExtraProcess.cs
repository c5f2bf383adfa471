/*
 * Lets the tutorial advance only when the chosen object is a draggable attachment whose part is a
 * weapon; anything else is refused.
 */
using UnityEngine;
using Mech.Data;

public class SelectWeaponExtraProcess : ITutorialExtraProcess
{
    public int TargetStep { get; set; }

    public SelectWeaponExtraProcess(int targetStep = -1)
    {
        this.TargetStep = targetStep;
    }

    public bool CheckExtraCondition(GameObject obj)
    {
        DraggableAttachment target = obj.GetComponent<DraggableAttachment>();
        if (target == null)
        {
            return false;
        }

        if (target.Part is WeaponAttachment)
        {
            return true;
        }
        return false;
    }
}
