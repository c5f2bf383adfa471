using UnityEngine;
using UnityEngine.UI;
using uGUIPanelManager;

/// <summary>
/// News modal. ShowNewsView asks the server for the news list and opens the modal on the first
/// item; an empty or failed list leaves it closed.
/// </summary>
public class NewsView : ModalBackEvent
{
    [SerializeField]
    private NewsList newsList;
    [SerializeField]
    private Button closeBtn;

    private void Start()
    {
        closeBtn.onClick.AddListener(CloseNewsView);
    }

    public void ShowNewsView()
    {
        GameSparksManager.Instance.GetNewsList(NewsListCallback);
    }

    public override void BackEvent()
    {
        closeBtn.onClick.Invoke();
    }

    private void NewsListCallback(bool success, News[] newsArray)
    {
        // NewsList.SetupList opens the first item, so it is only called with at least one item.
        if (!success || newsArray == null || newsArray.Length == 0)
        {
            return;
        }

        // Buttons left over from a longer earlier list are hidden before the new list is set up.
        newsList.ClearList();
        uGUIManager.instance.SetPanelStateInst(gameObject.name, PanelState.Show);
        newsList.SetupList(newsArray);
    }

    private void CloseNewsView()
    {
        uGUIManager.instance.SetPanelStateInst(gameObject.name, PanelState.Hide);
    }
}
