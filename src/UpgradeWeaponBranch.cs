/*
 * Tutorial branch for chapter step 5 that points the player at speeding up an upgrade. It does
 * this directly in the lobby, or through a two-step pack in the hangar.
 */
using UnityEngine;
using UnityEngine.UI;


public class UpgradeWeaponBranch : ITutorialBranch
{
    GameObject screenObj;
    #region Interface

    TutorialStepBase[] stepArray;

    public bool BranchProcess(int step)
    {
        if (step != 5)
        {
            return false;
        }

        screenObj = UIController.Instance.GetCurrentScreenObj();
        if (screenObj.tag == "LobbyScreen")
        {
            Transform btn = UIController.Instance.LobbyManager.GetUpgradeSpeedupBtn().transform;
            TutorialController.Instance.SetPromptPos(btn);
        }
        else if (screenObj.tag == "HangarScreen")
        {
            int screenMode = 0;
            if (UIController.Instance.HangarScreen.ItemDetailPanel.IsShowItemDetail())
            {
                // When the item detail panel is already open, the pack starts at index 1, the
                // speedup button, and skips the item click.
                screenMode = 1;
            }
            Button upgradingBtn = UIController.Instance.HangarScreen.GetUpgradingItem();
            if (upgradingBtn != null)
            {
                Button speedupBtn = UIController.Instance.HangarScreen.ItemDetailPanel.GetSpeedupBtn();

                // The array is reused, so each new pack shares the same instance.
                if (stepArray == null)
                {
                    stepArray = new TutorialStepBase[2];
                }

                stepArray[0] = new TutorialButton(upgradingBtn);
                stepArray[1] = new TutorialButton(speedupBtn);

                TutorialPack pack = new TutorialPack(TutorialChapter.UpgradeWeapon.ToString(), stepArray);
                TutorialController.Instance.SetupTutorial(pack, screenMode);
            }
        }

        // Returns true for any screen at step 5, even if nothing was shown, which keeps
        // TutorialTrigger from building its regular steps.
        return true;
    }

    #endregion
}
