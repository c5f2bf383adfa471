/*
 * One entry in the news list. Init stores the news item and the owning NewsList, shows the short
 * title and activates the object. A click asks the list to display that item.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewsButton : MonoBehaviour
{
    #region 物件 Objects
    [SerializeField]
    private Text titleText;
    #endregion ／物件 Objects

    private NewsList newsList;
    private Button button;
    private News news;

    private void Start ()
    {
        button = gameObject.GetComponent<Button>();
        // Wired in Start, so the listener exists once the object first becomes active.
        button.onClick.AddListener(ClickNews);
    }
    
    /// <summary>
    /// 初始化
    /// </summary>
    public void Init(News news, NewsList newsList)
    {
        this.news = news;
        this.newsList = newsList;
        titleText.text = news.ShortTitle;
        gameObject.SetActive(true);
    }

    /// <summary>
    /// 按下訊息按鈕
    /// </summary>
    private void ClickNews()
    {
        newsList.SelectNews(news);
    }
}
