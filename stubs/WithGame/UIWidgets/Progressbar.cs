// Stand-in for UIWidgets (New UI Widgets): Progressbar. It is built into the game's assembly, beside the
// plug-in's enums there (ProgressbarTextTypes in src/UIWidgets/ProgressbarSample.cs). Setting Value, Max
// or TextType sizes the bar's mask to Value / Max of the full bar's width and writes the text.
using UnityEngine;
using UnityEngine.UI;

namespace UIWidgets
{
    public class Progressbar : MonoBehaviour
    {
        /// <summary>Host: the parts, as the inspector links them: the mask whose width shows the fill, the full bar (its width is 100%) and its text.</summary>
        public RectTransform BarMask;
        public Image FullBar;
        public Text FullBarText;

        [SerializeField] int max = 100;
        [SerializeField] int value;
        [SerializeField] ProgressbarTextTypes textType = ProgressbarTextTypes.None;

        public int Max
        {
            get { return max; }
            set { max = value; UpdateProgressbar(); }
        }

        public int Value
        {
            get { return value; }
            set { this.value = value; UpdateProgressbar(); }
        }

        /// <summary>None leaves the text as it is; Percent writes "37%", Range "37 / 50".</summary>
        public ProgressbarTextTypes TextType
        {
            get { return textType; }
            set { textType = value; UpdateProgressbar(); }
        }

        void UpdateProgressbar()
        {
            float fill = max > 0 ? Mathf.Clamp01((float)value / max) : 0f;
            if (BarMask != null && FullBar != null)
            {
                float width = ((RectTransform)FullBar.transform).rect.width;
                BarMask.sizeDelta = new Vector2(width * fill, BarMask.sizeDelta.y);
            }
            if (FullBarText == null) return;
            if (textType == ProgressbarTextTypes.Percent) FullBarText.text = Mathf.RoundToInt(fill * 100f) + "%";
            else if (textType == ProgressbarTextTypes.Range) FullBarText.text = value + " / " + max;
        }
    }
}
