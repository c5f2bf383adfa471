/*
 * Fills the news button list, reusing pooled NewsButtons and creating more when needed, then shows
 * the first item in the shared NewsContent. The buttons send their clicks back through SelectNews.
 */
using System.Collections.Generic;
using UnityEngine;

public class NewsList : MonoBehaviour
{
    [SerializeField]
    private NewsContent content;
    [SerializeField]
    private GameObject newsBtnPrefab;
    [SerializeField]
    private Transform root;

    private List<NewsButton> btns = new List<NewsButton>();

    /// <summary>
    /// 建立News List
    /// </summary>
    /// <param name="newsArray"></param>
    public void SetupList(News[] newsArray)
    {
        // Buttons left over beyond newsArray.Length from an earlier call are not hidden here;
        // ClearList hides all of them.
        for (int i = 0; i < newsArray.Length; i++)
        {
            if (i >= btns.Count)
            {
                GameObject clone = Instantiate(newsBtnPrefab, root);
                clone.transform.localScale = Vector3.one;
                NewsButton button = clone.GetComponent<NewsButton>();
                btns.Add(button);
            }
            btns[i].Init(newsArray[i], this);
        }

        // Needs at least one news entry; an empty array throws IndexOutOfRangeException.
        SelectNews(newsArray[0]);
    }

    /// <summary>
    /// 被點選了一則訊息
    /// </summary>
    public void SelectNews(News news)
    {
        content.ShowNews(news);
    }

    /// <summary>
    /// 清理訊息列表
    /// </summary>
    public void ClearList()
    {
        for (int i = 0; i < btns.Count; i++)
        {
            btns[i].gameObject.SetActive(false);
        }
    }
}
