/*
 * Shows one news item in a scroll view by reusing pooled Text, Image and NewsLinkBtn objects. It
 * creates new ones only when an item needs more of a kind than any earlier item did. ClearContent
 * hides everything, scrolls to the top and makes the root invisible. ShowNews then refills the
 * content in order and reveals it 0.1 s later via Invoke.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using U2D = UnityEngine.U2D;

public class NewsContent : MonoBehaviour
{
    [SerializeField]
    private Text titleText;
    [SerializeField]
    private Text dateText;
    [SerializeField]
    private GameObject textPrefab;
    [SerializeField]
    private GameObject imagePrefab;
    [SerializeField]
    private GameObject linkBtnPrefab;
    [SerializeField]
    private Transform contentRoot;
    [SerializeField]
    private ScrollRect scrollRect;
    [SerializeField]
    private CanvasGroup rootCanvasGroup;

    private List<Text> textList = new List<Text>();
    private List<Image> imageList = new List<Image>();
    private List<NewsLinkBtn> linkBtnList = new List<NewsLinkBtn>();
    private U2D.SpriteAtlas atlas;
    private string strUrl;

    /// <summary>
    /// 顯示訊息
    /// </summary>
    /// <param name="news"></param>
    public void ShowNews(News news)
    {
        ClearContent();
        titleText.text = news.Title;
        dateText.text = news.Date;

        // Needs contentRoot to have at least one child; otherwise GetChild(-1) throws. Each
        // element is moved to an ever-larger index, so the shown elements follow the order of
        // news.Datas.
        int siblingIndex = contentRoot.GetChild(contentRoot.childCount -1).GetSiblingIndex()+1;

        int textCount = 0;
        int imageCount = 0;
        int linkBtnCount = 0;

        for (int i = 0; i < news.Datas.Length; i++)
        {
            if (news.Datas[i].Type == NewsData.NewsContentType.Text)
            {
                // The pool grows only when the count reaches its size. For example, if an earlier
                // item used 2 texts and this one needs 3, one new Text is created.
                if (textCount >= textList.Count)
                {
                    GameObject clone = Instantiate(textPrefab, contentRoot);
                    clone.transform.localScale = Vector3.one;
                    Text cloneText = clone.GetComponent<Text>();
                    textList.Add(cloneText);
                }

                textList[textCount].text = news.Datas[i].Content;
                textList[textCount].transform.SetSiblingIndex(siblingIndex);
                textList[textCount].gameObject.SetActive(true);
                textCount++;
            }
            else if (news.Datas[i].Type == NewsData.NewsContentType.Image)
            {
                // Loads the "newsimage" atlas once and keeps it. If it comes back null, pooled
                // images keep whatever sprite they last had but are still sized and shown.
                if (atlas == null)
                {
                    atlas = new Util.SpriteAtlasCreateRequest("newsimage", false).CreatedAsset;
                }

                if (imageCount >= imageList.Count)
                {
                    GameObject clone = Instantiate(imagePrefab, contentRoot);
                    clone.transform.localScale = Vector3.one;
                    Image cloneImage = clone.GetComponent<Image>();
                    imageList.Add(cloneImage);
                }

                if (atlas != null)
                {
                    imageList[imageCount].sprite = atlas.GetSprite(news.Datas[i].Content);
                }
                // Sizes the image to its sprite's pixel dimensions.
                imageList[imageCount].SetNativeSize();
                imageList[imageCount].transform.SetSiblingIndex(siblingIndex);
                imageList[imageCount].gameObject.SetActive(true);
                imageCount++;
            }
            else if (news.Datas[i].Type == NewsData.NewsContentType.Link)
            {
                if (linkBtnCount >= linkBtnList.Count)
                {
                    GameObject clone = Instantiate(linkBtnPrefab, contentRoot);
                    clone.transform.localScale = Vector3.one;
                    NewsLinkBtn cloneLinkBtn = clone.GetComponent<NewsLinkBtn>();
                    linkBtnList.Add(cloneLinkBtn);
                }

                linkBtnList[linkBtnCount].transform.SetSiblingIndex(siblingIndex);
                linkBtnList[linkBtnCount].gameObject.SetActive(true);
                // NewsLinkBtn clears its URL when disabled, and ClearContent disables it, so the
                // URL is set again on every reuse.
                linkBtnList[linkBtnCount].SetUrl(news.Datas[i].Content);

                linkBtnCount++;
            }
            // Advances for every data entry, whatever its type.
            siblingIndex++;
        }

        // The alpha stays 0 from ClearContent until DelayShowUp runs. Each ShowNews call queues
        // its own delayed reveal.
        Invoke("DelayShowUp", 0.1f);
    }

    private void DelayShowUp()
    {
        rootCanvasGroup.alpha = 1f;
    }

    /// <summary>
    /// 清理訊息
    /// </summary>
    public void ClearContent()
    {
        rootCanvasGroup.alpha = 0f;
        // A vertical normalized position of 1 is the top of the scroll view.
        scrollRect.verticalNormalizedPosition = 1;

        titleText.text = string.Empty;
        dateText.text = string.Empty;
        // Entries stay in the pools and are only hidden, so later calls reuse them.
        for (int i = 0; i < imageList.Count; i++)
        {
            imageList[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < textList.Count; i++)
        {
            textList[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < linkBtnList.Count; i++)
        {
            linkBtnList[i].gameObject.SetActive(false);
        }
    }
}
