/*
 * Counts an integer shown in a Text from its last value to a new one, updating once per frame and
 * optionally through a format string. SetNewValue starts the Play coroutine, or sets the number at
 * once through InitNumber when the object is inactive. lastValue marks where the next count
 * begins.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class RealNumberTextAnimation : AbstractNumberTextAnimation<int>
{
    private System.Action animCallback;
    [SerializeField]
    private float speed = 1;
    [SerializeField]
    private Text numberText;

    private StringBuilder strBuilder = new StringBuilder();
    // Show an additional format
    public string Format;
    private Coroutine coroutine;
    private int currentValue;
    private float timer;
    private int lastValue;

    private int lerpNumber;

    public override void InitNumber(int current)
    {
        currentValue = current;
        lastValue = currentValue;
        strBuilder.Length = 0;
        numberText.text = strBuilder.Append(currentValue).ToString();
    }

    public override void SetNewValue(int current)
    {
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
            // If a count was still running, the next one starts from that count's target, not from
            // the number currently on screen.
            lastValue = currentValue;
        }
        currentValue = current;
        if (!gameObject.activeInHierarchy)
        {
            InitNumber(current);
            return;
        }
        lerpNumber = lastValue;
        coroutine = StartCoroutine(Play(lastValue, currentValue));
    }

    public void SetNewValue(int current, System.Action callback)
    {
        animCallback = callback;
        SetNewValue(current);
    }

    protected override IEnumerator Play(int current, int target)
    {
        while (lerpNumber != target)
        {
            //Convert to units of seconds so the speed actual value can control the execute speed
            timer += speed * Time.deltaTime;
            // Lerp clamps its parameter at 1, so with speed 1 a count finishes after one second;
            // counting from 0 to 100, for example, shows 50 at 0.5 s.
            lerpNumber = (int)Mathf.Lerp(current, target, timer);
            // show number string on UI text
            strBuilder.Length = 0;
            if (!string.IsNullOrEmpty(Format))
                numberText.text = strBuilder.AppendFormat(Format, lerpNumber.ToString()).ToString();
            else
                numberText.text = strBuilder.Append(lerpNumber).ToString();
            yield return null;
        }
        // timer is reset only here, when a count completes.
        timer = 0;
        lastValue = target;
        if (animCallback != null)
            animCallback();
    }
}
