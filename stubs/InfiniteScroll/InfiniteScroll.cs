// Stand-in for the InfiniteScroll plug-in: the base of a looping uGUI list. Its items are the children
// of content, laid out one after another along the subclass's axis; a drag moves content, and an item
// that leaves one end is moved to the other end, so the list never runs out. The subclass answers the
// geometry (an item's size and position, the axis and its direction).
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class InfiniteScroll : UIBehaviour, IDragHandler
{
    /// <summary>Host: the scrolled object (the ScrollRect's content); its children are the items.</summary>
    public RectTransform content;

    /// <summary>The step one item takes along the axis (its size and the layout gap).</summary>
    protected abstract float GetSize(RectTransform item);

    /// <summary>The axis's component of a vector.</summary>
    protected abstract float GetDimension(Vector2 vector);

    /// <summary>The vector of a forward distance along the axis.</summary>
    protected abstract Vector2 GetVector(float value);

    /// <summary>How far the item has gone forward past the start edge of the view.</summary>
    protected abstract float GetPos(RectTransform item);

    /// <summary>The sign that turns a drag along the axis into a forward distance.</summary>
    protected abstract int OneOrMinusOne();

    void Start()
    {
        Layout();
    }

    /// <summary>Moves content with the drag along the axis, then wraps the items that left the view.</summary>
    public void OnDrag(PointerEventData eventData)
    {
        if (content == null) return;
        content.localPosition += (Vector3)GetVector(GetDimension(eventData.delta) * OneOrMinusOne());
        Wrap();
    }

    /// <summary>Puts the items one step apart from the start of content, in sibling order (the layout group's work).</summary>
    void Layout()
    {
        if (content == null) return;
        float offset = 0f;
        foreach (RectTransform item in content)
        {
            item.localPosition = GetVector(-offset);
            offset += GetSize(item);
        }
    }

    /// <summary>
    /// The first item, once wholly past the start edge, goes to the end; a gap before the first item
    /// brings the last one to the front. content moves back by that item's step so nothing shifts on view.
    /// </summary>
    void Wrap()
    {
        for (int guard = content.childCount; guard > 1; guard--)
        {
            var first = (RectTransform)content.GetChild(0);
            var last = (RectTransform)content.GetChild(content.childCount - 1);
            float pos = GetPos(first);
            if (pos > GetSize(first))
            {
                content.localPosition += (Vector3)GetVector(-GetSize(first));
                first.SetAsLastSibling();
            }
            else if (pos < 0f)
            {
                content.localPosition += (Vector3)GetVector(GetSize(last));
                last.SetAsFirstSibling();
            }
            else
            {
                return;
            }
            Layout();
        }
    }
}
