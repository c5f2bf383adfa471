/*
 * Reports tutorial progress when its button is clicked, as long as the player still has that
 * chapter's tutorial; otherwise the component removes itself.
 */
using UnityEngine;
using UnityEngine.UI;
using GameAnalyticsSDK;

public class TutorialSendEvent : MonoBehaviour
{
    [SerializeField]
    private TutorialChapter chapter;
    [SerializeField]
    private string content;
    private Button button;

    private TutorialData data;

    private void Start()
    {
        if (!GameMain.Instance.Player.Tutorial.HaveTutorial(chapter))
        {
            Destroy(this);
            return;
        }

        button = GetComponent<Button>();
        button.onClick.AddListener(SendEvent);
    }

    /// <summary>
    /// For components added at runtime; it has to run before Start, which reads chapter.
    /// </summary>
    public void Init(TutorialChapter chapter, string content)
    {
        this.chapter = chapter;
        this.content = content;
    }

    private void SendEvent()
    {
        if (!GameMain.Instance.Player.Tutorial.HaveTutorial(chapter))
        {
            button.onClick.RemoveListener(SendEvent);
            Destroy(this);
            return;
        }

        int targetStep = UIController.Instance.GetTutorialStep(chapter, content);
        // A result of -1 stops here without reporting.
        if (targetStep == -1)
        {
            return;
        }

        data = GameMain.Instance.Player.Tutorial.GetTutorialData(chapter.ToString());

        // Sends only when the stored step is below the target, so a click never reports an earlier
        // step.
        if (data.Step < targetStep)
        {
            GameSparksManager.Instance.TutorialProgress(null, true, chapter.ToString(), targetStep);
            GameAnalytics.NewDesignEvent("Tutorial:" + chapter.ToString() + ":" + targetStep.ToString(), 1f);
        }

    }
}
