/*
 * Tutorial branch for vehicle upgrading. At step 4 it points the tutorial prompt at the upgrade
 * speed-up button on the lobby or hangar screen, chosen by the current screen's tag. For any other
 * step it returns false and does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeVehicleBranch : ITutorialBranch
{

	GameObject screenObj;
    public bool BranchProcess(int step)
    {
        if(step != 4)
        {
            return false;
        }
        screenObj = UIController.Instance.GetCurrentScreenObj();
        if(screenObj.tag == "LobbyScreen")
        {
            Transform speedupBtn = UIController.Instance.LobbyManager.GetUpgradeSpeedupBtn().transform;
            TutorialController.Instance.SetPromptPos(speedupBtn);
        }
        else if(screenObj.tag == "HangarScreen")
        {
            Button speedupBtn = UIController.Instance.HangarScreen.BottomBarController.GetSpeedupBtn();
            TutorialController.Instance.SetPromptPos(speedupBtn.transform);
        }
        // Returns true at step 4 even when neither tag matches and no prompt is placed.
        return true;
    }
}
