/*
 * A news link button. On click it opens its stored URL with Application.OpenURL. The URL is set
 * through SetUrl and cleared whenever the object is disabled, so a click with no URL does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewsLinkBtn : MonoBehaviour
{
    private Button linkBtn;
    private string url;

    private void Start()
    {
        linkBtn = GetComponent<Button>();
        linkBtn.onClick.AddListener(ClickBtn);
    }

    private void OnDisable()
    {
        url = string.Empty;
    }

    public void SetUrl(string url)
    {
        this.url = url;
    }

    private void ClickBtn()
    {
        if (string.IsNullOrEmpty(url)) return;

        Application.OpenURL(url);
    }
}
