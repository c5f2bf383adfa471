// Stand-in for Unity UI: the graphics (Graphic, Text, Image, RawImage, Outline) and CanvasGroup,
// CanvasScaler and RectTransformUtility. Nothing is drawn: they keep what is set (Image.fillAmount
// clamped to 0..1 as in Unity).
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        Color m_Color = Color.white;
        [NonSerialized] float fadeAlpha = 1f;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        /// <summary>Fades the drawn alpha (not color) to alpha; nothing is drawn, so only the target is kept.</summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            fadeAlpha = alpha;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        string m_Text = "";

        /// <summary>Kept as set (null reads back as "", as in Unity).</summary>
        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }
    }

    public class Image : MaskableGraphic
    {
        Sprite m_Sprite;
        float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }

        /// <summary>Sizes the rect to the sprite's pixels; the placeholder sprites have none, so the size stays.</summary>
        public void SetNativeSize()
        {
        }
    }

    public class RawImage : MaskableGraphic
    {
        Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }
    }

    public class Outline : UIBehaviour
    {
        Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

        public Color effectColor
        {
            get { return m_EffectColor; }
            set { m_EffectColor = value; }
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        float m_ScaleFactor = 1f;

        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = value; }
        }
    }
}

namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        float m_Alpha = 1f;
        bool m_Interactable = true;
        bool m_BlocksRaycasts = true;

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = value; }
        }

        /// <summary>When false, the Selectables under it do not answer clicks.</summary>
        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        /// <summary>State only: the host names the object under the pointer, there is no raycast.</summary>
        public bool blocksRaycasts
        {
            get { return m_BlocksRaycasts; }
            set { m_BlocksRaycasts = value; }
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The point of the rect's plane under the screen point: along the camera's ray, or with no camera
        /// (a Screen Space - Overlay canvas, where screen pixels are world units) straight along +z.
        /// False when the ray runs parallel to the plane.
        /// </summary>
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            var ray = cam != null ? cam.ScreenPointToRay(screenPoint) : new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward);
            var normal = rect.rotation * Vector3.back;
            float facing = Vector3.Dot(ray.direction, normal);
            if (Mathf.Abs(facing) < 1e-6f) return false;
            float distance = Vector3.Dot(rect.position - ray.origin, normal) / facing;
            worldPoint = ray.origin + ray.direction * distance;
            return true;
        }
    }
}
