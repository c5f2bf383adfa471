// Stand-in for the UIWidgets samples: the tree-view sample component, known by name only
// (src/UIWidgetsSamples/ITreeViewSampleItem.cs names it; nothing calls it).
using UnityEngine;

namespace UIWidgetsSamples
{
    public class TreeViewSampleComponent : MonoBehaviour
    {
    }
}
