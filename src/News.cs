/// <summary>
/// One news item from the server's "GetNews" list. ShortTitle labels its button in the list;
/// Datas is its body, shown in order.
/// </summary>
public class News
{
    public string Title;
    public string ShortTitle;
    public string Date;
    public NewsData[] Datas;
}

/// <summary>
/// One block of a news body. Content is the text, the sprite name in the "newsimage" atlas, or the
/// URL the link button opens, depending on Type.
/// </summary>
public class NewsData
{
    public enum NewsContentType
    {
        Text,
        Image,
        Link
    }

    public NewsContentType Type;
    public string Content;
}
