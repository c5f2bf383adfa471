/*
 * Scene singleton that walks a TutorialPack by StepIndex. CheckStep shows the dialog for dialog
 * steps, or moves a shared prompt marker onto the button for button steps. It closes everything
 * once the index passes the last step. SetupTutorial must run first; CallNext,
 * CallNextByExtraCondition and the CallPrevious overloads then change StepIndex and redisplay. The
 * prompt object is created from its prefab the first time it is needed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using GameAnalyticsSDK;


public class TutorialController : MonoBehaviour
{
    /// <summary>
    /// Null before Awake and after OnDestroy.
    /// </summary>
    public static TutorialController Instance = null;

    private string currentScreenTag;

    #region Inspector

    public TutorialPack CurrentPack { get; private set; }
    public int StepIndex { get; private set; }

    [SerializeField]
    private GameObject promptPrefab;
    [SerializeField]
    private GameObject dialog;
    [SerializeField]
    private Text dialogText;
    [SerializeField]
    private Button dialogBtn;


    [SerializeField]
    private Transform promptPoint;

    #endregion

    #region Mono

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    private void Start()
    {
        dialogBtn.onClick.AddListener(ClickDialogBg);
    }

    #endregion

    public void SetupTutorial(TutorialPack pack, int stepIndex = 0)
    {
        StepIndex = stepIndex;
        CurrentPack = pack;
        CheckStep();
    }

    /// <summary>
    /// Returns the current button step's object, or null for a dialog step; it needs a pack and an
    /// in-range index.
    /// </summary>
    public GameObject GetCurrentDirectionObj()
    {
        if (CurrentPack.TutorialSteps[StepIndex] is TutorialButton)
        {
            return ((TutorialButton)CurrentPack.TutorialSteps[StepIndex]).Button.gameObject;
        }

        return null;
    }

    public string GetCurrentTutorialName()
    {
        if (CurrentPack == null)
            return string.Empty;

        return CurrentPack.TutorialName;
    }

    #region function

    public void CallPrevious()
    {
        if (CurrentPack == null)
            return;

        // Stops at step 0 rather than going negative.
        if (StepIndex - 1 >= 0)
        {
            StepIndex--;
            CheckStep();
        }
    }

    /// <summary>
    /// Accepts any non-negative index, so it can also move forward; an index past the end closes
    /// the tutorial.
    /// </summary>
    public void CallPrevious(int targetStepIndex)
    {
        if (CurrentPack == null)
            return;

        if (targetStepIndex < 0)
            return;

        StepIndex = targetStepIndex;
        CheckStep();
    }

    public void CallNext(GameObject btnObj)
    {
        if (CurrentPack == null)
            return;

        // Only button steps check which object was clicked; a dialog step advances for any caller.
        if (CurrentPack.TutorialSteps[StepIndex] is TutorialButton)
        {
            TutorialButton btn = (TutorialButton)CurrentPack.TutorialSteps[StepIndex];
            if (btnObj != btn.Button.gameObject)
                return;
        }

        StepIndex++;
        CheckStep();
    }

    public void CallNextByExtraCondition(GameObject btnObj, ITutorialExtraProcess process)
    {
        if (CurrentPack == null)
        {
            return;
        }

        if (!process.CheckExtraCondition(btnObj))
        {
            return;
        }

        // A negative TargetStep means advance one step; otherwise jump straight to that step.
        if (process.TargetStep < 0)
        {
            StepIndex++;
        }
        else
        {
            StepIndex = process.TargetStep;
        }
        CheckStep();
    }

    /// <summary>
    /// Resets to step 0 and hides the dialog and prompt; a later SetupTutorial is needed to resume.
    /// </summary>
    public void Stop()
    {
        StepIndex = 0;
        Close();
    }

    public void DisablePromptPoint()
    {
        EnablePrompt(false);
    }

    #endregion

    public void Close()
    {
        CurrentPack = null;
        dialog.SetActive(false);
        EnablePrompt(false);
    }

    public void SetPromptPos(Transform target)
    {
        SetPrompt(target);
        EnablePrompt(true);
    }

    public void CallBackPrompt()
    {
        SetPrompt(this.transform);
        EnablePrompt(false);
    }

    private void ClickDialogBg()
    {
        // Reports the step as 1-based, e.g. StepIndex 0 in chapter X sends "Tutorial:X:1".
        GameAnalytics.NewDesignEvent("Tutorial:" + CurrentPack.TutorialName + ":" + (StepIndex + 1).ToString(), 1f);
        CallNext(dialogBtn.gameObject);
    }

    private void CheckStep()
    {
        if (StepIndex < 0)
            return;

        // An empty pack closes at once.
        if (StepIndex >= CurrentPack.TutorialSteps.Length)
        {
            Close();
            return;
        }

        if (CurrentPack.TutorialSteps[StepIndex] is TutorialButton)
        {
            dialog.SetActive(false);
            EnablePrompt(true);

            TutorialButton step = (TutorialButton)CurrentPack.TutorialSteps[StepIndex];
            SetPromptPos(step.Button.transform);
        }
        else if (CurrentPack.TutorialSteps[StepIndex] is TutorialDialog)
        {
            dialog.SetActive(true);
            EnablePrompt(false);

            TutorialDialog step = (TutorialDialog)CurrentPack.TutorialSteps[StepIndex];
            dialogText.text = step.Message;
        }
    }

    private void EnablePrompt(bool enable)
    {
        if (promptPoint == null)
        {
            promptPoint = Instantiate(promptPrefab).transform;
        }
        promptPoint.gameObject.SetActive(enable);
    }

    /// <summary>
    /// Reparents the prompt under the target at its local origin and makes it the last sibling, so
    /// it draws above the target's other children.
    /// </summary>
    private void SetPrompt(Transform target)
    {
        if (promptPoint == null)
        {
            promptPoint = Instantiate(promptPrefab).transform;
        }
        promptPoint.SetParent(target);
        promptPoint.localPosition = Vector3.zero;
        promptPoint.SetAsLastSibling();
    }
}
