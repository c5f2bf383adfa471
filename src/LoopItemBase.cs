/*
 * Base for scroll list cells; each subclass fills its content from a loosely typed object.
 */
using UnityEngine;

public abstract class LoopItemBase : MonoBehaviour
{
    public abstract void ScrollCellContent(object objectsToFill);
}
