/*
 * Horizontal version of InfiniteScroll. An item's size is its LayoutElement minimum width plus the
 * HorizontalLayoutGroup spacing. Positions and vectors use the x axis with its sign negated, and
 * OneOrMinusOne reports -1 to match.
 */
using UnityEngine;
using UnityEngine.UI;

public class InfiniteHorizontalScroll : InfiniteScroll
{
	protected override float GetSize(RectTransform item)
	{
		return item.GetComponent<LayoutElement>().minWidth + content.GetComponent<HorizontalLayoutGroup>().spacing;
	}

	protected override float GetDimension(Vector2 vector)
	{
		return vector.x;
	}

	protected override Vector2 GetVector(float value)
	{
		return new Vector2(-value, 0);
	}

	protected override float GetPos(RectTransform item)
	{
		return -item.localPosition.x - content.localPosition.x;
	}

	protected override int OneOrMinusOne()
	{
		return -1;
	}
}
