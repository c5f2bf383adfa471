// Stand-in for Unity UI: the controls (Selectable, ColorBlock, Button, Slider, ScrollRect) and the layout
// components (layout groups and LayoutElement). A Button answers a pointer click when it is interactable
// and active; a Slider clamps its value and raises onValueChanged when it changes. There is no layout
// engine and no scrolling: ScrollRect and the layout groups keep their settings.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }
    }

    /// <summary>Takes the press and the release over it, as Unity's does, so a click on it is its own even under a parent that handles presses (nothing is drawn, so they change nothing).</summary>
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        bool m_Interactable = true;
        ColorBlock m_Colors;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public ColorBlock colors
        {
            get { return m_Colors; }
            set { m_Colors = value; }
        }

        /// <summary>interactable, and no CanvasGroup on this object or above it turns interaction off.</summary>
        internal bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                foreach (var group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable) return false;
                }
            }
            return true;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        UnityEvent m_OnClick = new UnityEvent();

        public UnityEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }

        /// <summary>A click from the event system: onClick runs only if the button is active, enabled and interactable.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!isActiveAndEnabled || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Slider : Selectable
    {
        float m_MinValue;
        float m_MaxValue = 1f;
        float m_Value;
        UnityEvent<float> m_OnValueChanged = new UnityEvent<float>();

        /// <summary>Clamped to minValue..maxValue; a change raises onValueChanged.</summary>
        public virtual float value
        {
            get { return m_Value; }
            set { Set(value); }
        }

        /// <summary>Host: the inspector's listeners go in through AddPersistentListener.</summary>
        public UnityEvent<float> onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        void Set(float input)
        {
            float clamped = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (clamped == m_Value) return;
            m_Value = clamped;
            m_OnValueChanged.Invoke(clamped);
        }
    }

    /// <summary>Keeps its normalized position as set; drags reach it but move nothing.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        Vector2 m_NormalizedPosition;

        public Vector2 normalizedPosition
        {
            get { return m_NormalizedPosition; }
            set { m_NormalizedPosition = value; }
        }

        public float horizontalNormalizedPosition
        {
            get { return m_NormalizedPosition.x; }
            set { m_NormalizedPosition = new Vector2(value, m_NormalizedPosition.y); }
        }

        public float verticalNormalizedPosition
        {
            get { return m_NormalizedPosition.y; }
            set { m_NormalizedPosition = new Vector2(m_NormalizedPosition.x, value); }
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        float m_Spacing;

        public float spacing
        {
            get { return m_Spacing; }
            set { m_Spacing = value; }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        float m_MinWidth = -1f;
        float m_MinHeight = -1f;

        /// <summary>-1 when not set, as in Unity.</summary>
        public float minWidth
        {
            get { return m_MinWidth; }
            set { m_MinWidth = value; }
        }

        /// <summary>-1 when not set, as in Unity.</summary>
        public float minHeight
        {
            get { return m_MinHeight; }
            set { m_MinHeight = value; }
        }
    }

    public class InputField : Selectable
    {
        string m_Text = "";

        /// <summary>What the player typed; the host sets it as the player would.</summary>
        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }
    }
}
