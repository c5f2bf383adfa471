/*
 * Animates a UIWidgets progress bar from its last value to a new one by resizing the bar mask and
 * rewriting its text. SetupValue turns current and max into a target width. InitProgressValue
 * jumps straight there, while SetNewProgressValue runs Play, which interpolates both the width and
 * the number over duration seconds. lastValue carries the end of one animation into the start of
 * the next. Optional callbacks fire at the end, or while the shown number equals max.
 */
using System.Collections;
using System.Text;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;

public class ProgressBarAnimation : MonoBehaviour
{
    public ValueType Type = ValueType.Range;

    [SerializeField]
    private Color outOfRangeColor = Color.red;
    [SerializeField]
    private Color normalColor = new Color(1f, 0.6f, 0f);

    [SerializeField]
    private float duration = 1;
    private StringBuilder strBuilder = new StringBuilder();
    private string progressRangeTextBase = "{0} / {1}";
    private string progressPercentTextBase = "{0}%";
    /// <summary>
    /// Only the overloads that take a callback replace these; the three-argument
    /// SetNewProgressValue keeps whatever was set before.
    /// </summary>
    private System.Action AnimCallBack;
    private System.Action<int> MaxCallBack;
    [SerializeField]
    private Progressbar bar;
    [SerializeField]
    private Image barImage;
    [SerializeField]
    private bool changeColor;

    private float lerpValue;
    private int lastValue;
    private Vector2 barSize;
    private int lerpText;
    private int maxValue;
    private int currentValue;
    private float barX;
    private Coroutine coroutine;

    void Awake()
    {
        if (bar == null)
        {
            bar = GetComponent<Progressbar>();
        }
    }

    public Progressbar GetProgressBar()
    {
        return bar;
    }


    public void InitProgressValue(int current, int max, bool outOfRange = false)
    {
        if (bar == null)
            return;
        SetupValue(current, max);
        // Setup Bar value x
        bar.BarMask.sizeDelta = new Vector2(barX, bar.BarMask.sizeDelta.y);
        // strBuilder is shared, so it is emptied before every SetValueText call.
        strBuilder.Length = 0;
        SetValueText(currentValue, maxValue);

        //Save last value
        lastValue = currentValue;

        if (changeColor)
            OutOfRangeHandler(outOfRange);
    }

    public void SetNewProgressValue(int current, int max, bool outOfRange = false)
    {
        if (bar == null)
            return;
        SetupValue(current, max);
        if (coroutine != null)
            StopCoroutine(coroutine);

        if (changeColor)
            OutOfRangeHandler(outOfRange);
        // An inactive object cannot run coroutines, so the new value is applied at once instead.
        if (!gameObject.activeInHierarchy)
        {
            InitProgressValue(current, max, outOfRange);
            return;
        }

        // The animation starts from the bar's current width and the last number shown.
        lerpValue = bar.BarMask.rect.width;
        lerpText = lastValue;
        coroutine = StartCoroutine(Play(bar.BarMask.rect.width, barX, lastValue, currentValue, maxValue));
    }

    public void SetNewProgressValue(int current, int max, bool outOfRange = false, System.Action callback = null)
    {
        AnimCallBack = callback;
        SetNewProgressValue(current, max, outOfRange);
    }

    public void SetNewProgressValueAndMaxCB(int current, int max, System.Action<int> callback = null)
    {
        MaxCallBack = callback;
        SetNewProgressValue(current, max, false);
    }

    private IEnumerator Play(float currentX, float targetX, int current, int target, int max)
    {
        strBuilder.Length = 0;
        SetValueText(current, max);
        float timer = 0;
        // The loop ends only when both the width and the number reach their targets exactly. The
        // width is set to its target once timer reaches duration, so this happens then.
        while (barSize.x != targetX || lerpText != target)
        {
            timer += Time.deltaTime;
            if (lerpText != target)
            {
                // Lerp clamps t at 1, so the number lands exactly on target once timer reaches
                // duration. The int cast truncates, so counting from 0 to 10 over 1 s shows 4 at
                // 0.45 s.
                lerpText = (int)Mathf.Lerp(current, target, timer / duration);
            }

            if (barSize.x != targetX)
            {
                lerpValue = timer >= duration ? targetX : Mathf.Lerp(currentX, targetX, timer / duration);
            }
            barSize.Set(lerpValue, bar.BarMask.sizeDelta.y);
            bar.BarMask.sizeDelta = barSize;

            strBuilder.Length = 0;
            SetValueText(lerpText, max);
            // Fires on every frame in which the shown number equals max, passing the target each
            // time.
            if (lerpText == max && MaxCallBack != null)
            {
                MaxCallBack(target);
            }
            yield return null;
        }
        // Stored so the next animation starts from this value.
        lastValue = target;
        if (AnimCallBack != null)
            AnimCallBack();
    }

    private void SetValueText(int current, int max)
    {
        if (Type == ValueType.Percent)
        {
            // The percentage is rounded; for example, 37 of 120 gives 30.83 and shows as "31%".
            var percent = (float)System.Math.Round((float)current / max * 100, 0);
            bar.FullBarText.text = strBuilder.AppendFormat(progressPercentTextBase, percent.ToString()).ToString();
        }
        else if (Type == ValueType.Range)
        {
            bar.FullBarText.text = strBuilder.AppendFormat(progressRangeTextBase, current.ToString(), max.ToString()).ToString();
        }

        // RealNumber shows the bare current value, while Percent and Range use the format strings
        // above.
        if (Type == ValueType.RealNumber)
            bar.FullBarText.text = current.ToString();
    }

    private void SetupValue(int current, int max)
    {
        currentValue = current;
        maxValue = max;
        // A max of zero or below gives an empty bar instead of dividing by it.
        if (maxValue <= 0)
        {
            barX = 0;
            return;
        }

        // Values above max are capped, so the bar never passes full width. On a 400-wide bar, 50
        // of 200 gives 100 and 250 of 200 gives 400.
        int realValue = System.Math.Min(currentValue, maxValue);
        barX = realValue / (float)maxValue * bar.FullBar.rectTransform.rect.width;
    }

    void OutOfRangeHandler(bool isOutOfRange)
    {
        if (isOutOfRange)
            barImage.color = outOfRangeColor;
        else
            barImage.color = normalColor;
    }

    public enum ValueType
    {
        RealNumber, // current
        Range, // current / max
        Percent // precent / 100
    }
}
