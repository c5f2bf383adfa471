/*
 * Lets the tutorial advance only for a vehicle card with shop data that the player's level already
 * unlocks.
 */
using UnityEngine;

public class SelectVehicleExtraProcess : ITutorialExtraProcess
{
    public int TargetStep { get; set; }

    public SelectVehicleExtraProcess(int targetStep = -1)
    {
        this.TargetStep = targetStep;
    }

    public bool CheckExtraCondition(GameObject obj)
    {
        VehicleItemCard target = obj.GetComponent<VehicleItemCard>();
        if (target.VehicleShopData == null)
        {
            return false;
        }

        if (target.VehicleShopData.UnlockLv > GameMain.Instance.Player.Level)
        {
            if (TutorialController.Instance != null)
            {
                // Rewinds to the step before TargetStep; with the default of -1 this asks for -2,
                // which CallPrevious ignores.
                TutorialController.Instance.CallPrevious(TargetStep - 1);
            }
            return false;
        }
        return true;
    }
}
