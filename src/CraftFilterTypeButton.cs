using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Marks a craft filter button with the part type it shows, so the tutorial can find it, and moves
/// the tutorial on when it is clicked. The filtering itself is done by CraftItemList's listener on
/// the same button.
/// </summary>
public class CraftFilterTypeButton : MonoBehaviour
{
    [SerializeField]
    private CraftingView.FilterType filterType;

    private Button button;
    private WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();

    private void Start()
    {
        GetButton().onClick.AddListener(ClickFilter);
    }

    public CraftingView.FilterType GetFilterType()
    {
        return filterType;
    }

    public Button GetButton()
    {
        if (button == null)
        {
            button = GetComponent<Button>();
        }
        return button;
    }

    private void ClickFilter()
    {
        if (TutorialController.Instance == null || TutorialController.Instance.CurrentPack == null)
        {
            return;
        }

        StartCoroutine(CheckTutorial());
    }

    /// <summary>
    /// Waits for the end of the frame, so CraftItemList's filter listener has rebuilt the list
    /// whichever listener was added first, and the tutorial searches the new entries.
    /// </summary>
    private IEnumerator CheckTutorial()
    {
        yield return waitForEndOfFrame;

        // CraftFilterExtraProcess reads the current step as a button step, so a dialog step, or a
        // tutorial closed meanwhile, is left alone.
        if (TutorialController.Instance == null || TutorialController.Instance.CurrentPack == null
            || TutorialController.Instance.GetCurrentDirectionObj() == null)
        {
            yield break;
        }

        TutorialController.Instance.CallNextByExtraCondition(gameObject, new CraftFilterExtraProcess());
    }
}
