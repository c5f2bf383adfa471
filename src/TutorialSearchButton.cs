/*
 * Maps tutorial keywords to a screen's buttons through parallel arrays: the tag at index i names
 * buttons[i]. Missing buttons are fetched from the screen's ScreenBase and cached.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialSearchButton : MonoBehaviour
{
    [SerializeField]
    private string[] buttonTags;

    [SerializeField]
    private Button[] buttons;

    public Button Search(string keyword)
    {
        int foundIndex = -1;
        for (int i = 0; i < buttonTags.Length; i++)
        {
            if (buttonTags[i] == keyword)
            {
                foundIndex = i;
                break;
            }
        }

        if (foundIndex < 0)
        {
            Debug.LogWarning("Invalid Keyword: " + keyword);
            return null;
        }

        // Returns a cached button. A null result from ScreenBase is stored too, so the next search
        // asks again.
        if (buttons[foundIndex] != null)
        {
            return buttons[foundIndex];
        }

        ScreenBase screenBase = GetComponent<ScreenBase>();
        buttons[foundIndex] = screenBase.HelpTutorialSearch(keyword);
        return buttons[foundIndex];
    }

    public void RemoveButton(string keyword)
    {
        int foundIndex = -1;
        for (int i = 0; i < buttonTags.Length; i++)
        {
            if (buttonTags[i] == keyword)
            {
                foundIndex = i;
                break;
            }
        }

        if (foundIndex < 0)
        {
            Debug.LogWarning("Invalid Keyword: " + keyword);
            return;
        }

        // Only drops the cache entry, so the following Search resolves the button anew.
        buttons[foundIndex] = null;
    }
}
