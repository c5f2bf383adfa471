/*
 * Tutorial gate that accepts a click only on the current step's button. For the weapon-buying
 * chapter it also re-resolves the next step's craft button.
 */
using UnityEngine;
using UnityEngine.UI;

public class CraftFilterExtraProcess : ITutorialExtraProcess
{
    public int TargetStep { get; set; }

    public CraftFilterExtraProcess(int targetStep = -1)
    {
        this.TargetStep = targetStep;
    }

    public bool CheckExtraCondition(GameObject obj)
    {
        int currentTutorialStep = TutorialController.Instance.StepIndex;
        TutorialButton tutorialBtn = (TutorialButton)TutorialController.Instance.CurrentPack.TutorialSteps[currentTutorialStep];
        // A click elsewhere restarts the tutorial at step 0 and blocks advancing.
        if (obj != tutorialBtn.Button.gameObject)
        {
            TutorialController.Instance.CallPrevious(0);
            return false;
        }

        if (TutorialController.Instance.CurrentPack != null)
        {
            int nextStep = TutorialController.Instance.StepIndex + 1;
            if (TutorialController.Instance.CurrentPack.TutorialName == TutorialChapter.BuyWeapon.ToString())
            {
                TutorialSearchButton tutorialSearch = UIController.Instance.GetCurrentScreenObj().GetComponent<TutorialSearchButton>();
                // Clearing the cached entry forces Search to ask the screen again, so the next
                // step targets the button now on screen.
                tutorialSearch.RemoveButton("CraftSelect:10202");
                Button targetBtn = tutorialSearch.Search("CraftSelect:10202");
                if (targetBtn != null)
                {
                    TutorialController.Instance.CurrentPack.TutorialSteps[nextStep] = new TutorialButton(targetBtn);
                }
            }
            
            // With the default TargetStep of -1, the controller then moves one step on.
            return true;
        }
        return false;
    }
}
