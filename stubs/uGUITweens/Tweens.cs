// Stand-in for the uGUI tweens (UnityEngine.UI.TweenPos, TweenScale, TweenAlpha, TweenColor, TweenCGAlpha):
// each runs from `from` to `to` over `duration` seconds (linear, unscaled time) in its own Update while
// it is enabled, then turns itself off and raises OnFinished (and the callback given to Play).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public abstract class UITweener : MonoBehaviour
    {
        public float duration = 1f;
        /// <summary>Raised each time a run reaches its end, after the tween has turned itself off.</summary>
        public UnityEvent OnFinished = new UnityEvent();
        [NonSerialized] float factor;
        [NonSerialized] Action playCallback;

        /// <summary>Back to the start: the target takes the `from` value at once.</summary>
        public void ResetToBeginning()
        {
            factor = 0f;
            Sample(0f);
        }

        /// <summary>Runs on from where the tween stands (a finished one ends again on its next frame).</summary>
        public void PlayForward()
        {
            enabled = true;
        }

        /// <summary>Runs from the start; onFinished is called once when this run ends.</summary>
        public void Play(Action onFinished)
        {
            playCallback = onFinished;
            ResetToBeginning();
            enabled = true;
        }

        void Update()
        {
            factor = duration > 0f ? Mathf.Min(1f, factor + Time.unscaledDeltaTime / duration) : 1f;
            Sample(factor);
            if (factor < 1f) return;
            enabled = false;
            var callback = playCallback;
            playCallback = null;
            OnFinished.Invoke();
            callback?.Invoke();
        }

        /// <summary>Puts the value at t (0 = from, 1 = to) on the target.</summary>
        protected abstract void Sample(float t);
    }

    /// <summary>Moves the local position.</summary>
    public class TweenPos : UITweener
    {
        public Vector3 from;
        public Vector3 to;

        protected override void Sample(float t)
        {
            transform.localPosition = Vector3.Lerp(from, to, t);
        }
    }

    /// <summary>Scales the local scale.</summary>
    public class TweenScale : UITweener
    {
        public Vector3 from = Vector3.one;
        public Vector3 to = Vector3.one;

        protected override void Sample(float t)
        {
            transform.localScale = Vector3.Lerp(from, to, t);
        }
    }

    /// <summary>Fades the alpha of the Graphic (Image, Text...) on the same object.</summary>
    public class TweenAlpha : UITweener
    {
        public float from = 1f;
        public float to = 1f;

        protected override void Sample(float t)
        {
            var graphic = GetComponent<Graphic>();
            if (graphic == null) return;
            var c = graphic.color;
            c.a = Mathf.Lerp(from, to, t);
            graphic.color = c;
        }
    }

    /// <summary>Tints the color of the Graphic (Image, Text...) on the same object.</summary>
    public class TweenColor : UITweener
    {
        public Color from = Color.white;
        public Color to = Color.white;

        protected override void Sample(float t)
        {
            var graphic = GetComponent<Graphic>();
            if (graphic == null) return;
            graphic.color = new Color(Mathf.Lerp(from.r, to.r, t), Mathf.Lerp(from.g, to.g, t), Mathf.Lerp(from.b, to.b, t), Mathf.Lerp(from.a, to.a, t));
        }
    }

    /// <summary>Fades the alpha of the CanvasGroup on the same object.</summary>
    public class TweenCGAlpha : UITweener
    {
        public float from = 1f;
        public float to = 1f;

        protected override void Sample(float t)
        {
            var group = GetComponent<CanvasGroup>();
            if (group != null) group.alpha = Mathf.Lerp(from, to, t);
        }
    }
}
