/*
 * Base for UI screens: Open takes free-form arguments, and a back action reaches the screen's own
 * ScreenBackProcess only when UIController's modal back check returns false.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class ScreenBase : MonoBehaviour
{
    protected abstract void ScreenBackProcess();
    public abstract void Open(params object[] objs);

    public virtual void Close()
    { }

    /// <summary>
    /// Screens with nothing to point a tutorial at keep this null default.
    /// </summary>
    public virtual Button HelpTutorialSearch(string keyword)
    {
        return null;
    }

    public void BackEventProcess()
    {
        if (UIController.Instance.CheckModalBackEvent())
        {
            return;
        }

        ScreenBackProcess();
    }
}
