/*
 * Builds tutorial packs for the player's current chapter and hands them to TutorialController.
 * CheckTutorial first lets a registered branch take over. Otherwise it keeps only the chapter's
 * steps authored for the screen now shown, turning click steps into found buttons and dialog steps
 * into messages. Start removes the whole tutorial setup when the player has no tutorials. The
 * equip animation is shown only until its PlayerPrefs flag is set.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Sirenix.OdinInspector;

public class TutorialTrigger : SerializedMonoBehaviour
{
    [SerializeField]
    private TutorialStepList StepList;
    [SerializeField]
    private TutorialEquipAnim tutorialEquipAnim;


    [SerializeField]
    private Dictionary<TutorialChapter,ITutorialBranch> TutorialBranchDict = new Dictionary<TutorialChapter, ITutorialBranch>();

    private List<TutorialStepBase> stepList;

    #region chapter protect value

    private TutorialStepData[] datas;
    private TutorialSearchButton searchBtn;
    private GameObject currentScreenObj;
    private string strScreen;
    #endregion

    private void Start()
    {
        // With no tutorials, marks the equip animation as seen and destroys it, the controller's
        // object and this component.
        if (GameMain.Instance.Player.Tutorial == null||GameMain.Instance.Player.Tutorial.GetTutorialArray().Length == 0)
        {
            if(PlayerPrefs.GetInt("EquipAnim",0)<=0)
                PlayerPrefs.SetInt("EquipAnim",1);         
            if(tutorialEquipAnim!=null)
                Destroy(tutorialEquipAnim.gameObject);
            Destroy(TutorialController.Instance.gameObject);
            Destroy(this);
        }
    }

    public void CheckTutorial(bool isLobby = false)
    {
        if (GameMain.Instance.Player.Tutorial == null || GameMain.Instance.Player.Tutorial.GetTutorialArray().Length == 0)
        {
            return;
        }

        int tutorialCount = GameMain.Instance.Player.Tutorial.GetTutorialArray().Length;

        string chapterStr = GameMain.Instance.Player.Tutorial.GetCurrentChapter();
        // Once the chapter is finished, the lobby only points the prompt at the battle button.
        if (string.IsNullOrEmpty(chapterStr))//current chapter has finished
        {
            if (isLobby && tutorialCount > 0)
            {
                TutorialController.Instance.SetPromptPos(UIController.Instance.LobbyManager.GetBattleButton());
            }
            return;
        }

        // Enum.Parse throws if the stored string names no TutorialChapter.
        TutorialChapter chapter = (TutorialChapter)System.Enum.Parse(typeof(TutorialChapter), chapterStr);
        TutorialData data = GameMain.Instance.Player.Tutorial.GetTutorialData(chapterStr);

        // A branch that returns true has handled this step itself, and the regular step list is
        // skipped.
        if (data.Step > 0 && TutorialBranchDict.ContainsKey(chapter))
        {
            //branch 的優先度應該高於進度欄
            if(TutorialBranchDict[chapter] is UpgradeVehicleBranch)
            {
                if(((UpgradeVehicleBranch)TutorialBranchDict[chapter]).BranchProcess(data.Step))
                {
                    return;
                }
            }
            else if(TutorialBranchDict[chapter] is UpgradeWeaponBranch)
            {
                if (((UpgradeWeaponBranch)TutorialBranchDict[chapter]).BranchProcess(data.Step))
                {
                    return;
                }
            }
        }

        if (!StepList.StepDict.ContainsKey(chapter))
        {
            return;
        }

        if (stepList == null)
        {
            stepList = new List<TutorialStepBase>();
        }
        else
        {
            stepList.Clear();
        }

        datas = StepList.StepDict[chapter];
        currentScreenObj = UIController.Instance.GetCurrentScreenObj();
        for (int i = 0; i < datas.Length; i++)
        {
            strScreen = datas[i].Screen.ToString();
            // Steps for other screens are skipped, so indices are local to this screen. For
            // example, [Lobby dialog, Hangar click A, Hangar dialog] on the hangar becomes [button
            // A, dialog].
            if (strScreen != currentScreenObj.tag)
            {
                continue;
            }

            if (datas[i].Type == TutorialStepList.TutorialStepType.Click)
            {
                searchBtn = currentScreenObj.GetComponent<TutorialSearchButton>();

                Button targetBtn = searchBtn.Search(datas[i].Content);
                if (targetBtn != null)
                {
                    stepList.Add(new TutorialButton(targetBtn));
                }
                else
                {
                    // Buttons that are not found are dropped, which shifts later steps down by
                    // one.
                    Debug.LogWarning("Can Found Button: " + datas[i].Content);
                }
            }
            else if (datas[i].Type == TutorialStepList.TutorialStepType.Dialog)
            {
                stepList.Add(new TutorialDialog(datas[i].Content));
            }
        }

        // ToArray copies the reused list, so clearing it on the next call leaves this pack intact.
        // The pack always starts at index 0.
        TutorialPack pack = new TutorialPack(chapterStr, stepList.ToArray());
        TutorialController.Instance.SetupTutorial(pack);
    }

    public void CheckShowEquipTutorialAnim()
    {
        if (PlayerPrefs.GetInt("EquipAnim", 0) > 0)
        {
            if (tutorialEquipAnim != null)
            {
                Destroy(tutorialEquipAnim.gameObject);
            }
            return;
        }

        tutorialEquipAnim.Show();
    }

    //判斷尚在哪一個進度，在哪一個步驟中
    public int GetStep(TutorialChapter chapter, string content)
    {
        // Counts over the whole chapter, not just this screen. Returns the 1-based position of the
        // first match, e.g. index 2 gives 3, or -1 when none match.
        for (int i = 0; i < StepList.StepDict[chapter].Length; i++)
        {
            if (StepList.StepDict[chapter][i].Content == content)
            {
                return i + 1;
            }
        }
        return -1;
    }
}
