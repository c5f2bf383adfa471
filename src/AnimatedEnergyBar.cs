/*
 * Drives a Slider energy bar that also has a trailing consumed-energy overlay, a ticker and
 * threshold colors. SetEnergy is the entry point. It clamps and writes the slider value, moves the
 * overlay's right edge, and then recolors the bar. The overlay edge moves at once when energy
 * rises, or after a delay through a coroutine when energy falls. The usable width is measured once
 * in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class AnimatedEnergyBar : MonoBehaviour
{
    public RectTransform ReferenceTransform;
    public RectTransform ConsumeAmount;

    [Tooltip("The amount of left and right padding of fill image")]
    public float PaddingWidth = 10;
    [Tooltip("The amount of left and right margin of fill image")]
    public float MarginWidth = 50;

    [Tooltip("Timer to animate consume amount")]
    public float AnimateWaitTimer = 1; //consuming wait time before animating consume amount width
    [Tooltip("Duration of consume amount animating")]
    public float AnimateTime = 0.5f;

    public ConvertToScreenUI ScreenUI;
    public RectTransform Ticker;

    public GameObject WarningObject;

    [Range(0, 1)]
    public List<float> ColorLevels = new List<float>();
    public List<Color> ColorSettings = new List<Color>();    
    public Color OriginalColor;

    [SerializeField]
    private Image barImage;

    private Slider slider;
    /// <summary>
    /// Usable bar width in pixels: reference width minus margin and padding, e.g. 300 - 50 - 10 =
    /// 240. Overlay insets and ticker positions are fractions of it.
    /// </summary>
    private float energyWidth;
    private Coroutine consumeAmountCoroutine;
    private Color lastSetupColor;

    private void Awake()
    {
        slider = GetComponent<Slider>();

        //-50 : Margin Width, -10 : Padding Width; 代表energy的有效範圍寬度
        //Ex: 有一個hp bar可以超出螢幕
        //使得活動範圍為-50~230，porpertion = (currentValue - (-50))/(230 - (-50)
        //集合 總寬 - (裡面的框 - 框到mask的offset) = hp bar活動範圍
        energyWidth = ReferenceTransform.rect.width - MarginWidth - PaddingWidth;

        if (barImage != null)
            OriginalColor = barImage.color;
    }

    /// <summary>
    /// Also replaces OriginalColor, so this color is the one restored once energy is above every
    /// threshold.
    /// </summary>
    public void SetBarColor(Color clr)
    {
        barImage.color = clr;
        OriginalColor = clr;
    }

    public void SetEnergy(float value)
    {
        if (slider == null)
        {
            return;
        }

        if (value > 1)
        {
            value = 1;
        }
        else if (value < 0)
        {
            value = 0;
        }

        // Skipping an unchanged value keeps a running overlay animation from being restarted with
        // a fresh delay.
        if (value == slider.value)
        {
            return;
        }

        slider.value = value; //slider value equals fill比例

        if (ScreenUI != null)
        {
            ScreenUI.Display(true);
        }

        if (ConsumeAmount != null)
        {
            // offsetMax.x is minus the consumed width, so with width 240 and offset -120 the
            // overlay covers 0.5. A new value above that means energy rose and the overlay snaps;
            // otherwise the overlay trails behind and animates.
            if ((energyWidth + ConsumeAmount.offsetMax.x) / energyWidth < value)
            {
                ConsumeAmount.offsetMax = new Vector2(-GetConsumedWidth(value), ConsumeAmount.offsetMax.y);
            }
            else
            {
                if (consumeAmountCoroutine != null)
                {
                    StopCoroutine(consumeAmountCoroutine);
                }
                // Animates only while the bar is on screen and active, since StartCoroutine cannot
                // run on an inactive object; otherwise the overlay jumps to its new width.
                if (ScreenUI != null && ScreenUI.IsInScreen && gameObject.activeInHierarchy)
                {
                    consumeAmountCoroutine = StartCoroutine(AnimateConsumeAmount());
                }
                else
                {
                    ConsumeAmount.offsetMax = new Vector2(-GetConsumedWidth(slider.value), ConsumeAmount.offsetMax.y);
                }
            }
            if (Ticker != null)
            {
                Ticker.anchoredPosition = new Vector2(energyWidth * (value / 1), Ticker.anchoredPosition.y);
            }
            
        }

        if (ColorLevels.Count > 0)
        {
            SetColor();
        }
    }

    /// <summary>
    /// After the wait, lerps the right inset from its current value to the width for the slider
    /// value read then, over AnimateTime seconds. Mathf.Lerp clamps t, so the last frame lands on
    /// the target.
    /// </summary>
    private IEnumerator AnimateConsumeAmount()
    {
        yield return new WaitForSeconds(AnimateWaitTimer);

        float targetRight = GetConsumedWidth(slider.value);
        float startRight = -ConsumeAmount.offsetMax.x;
        float startTime = Time.time;
        float t = 0;

        float tempRight = 0;
        while (t <= 1)
        {
            t = (Time.time - startTime) / AnimateTime;
            tempRight = Mathf.Lerp(startRight, targetRight, t);
            ConsumeAmount.offsetMax = new Vector2(-tempRight, ConsumeAmount.offsetMax.y);
            yield return null;
        }
    }

    private float GetConsumedWidth(float value)
    {
        return energyWidth * (1 - value);
    }

    /// <summary>
    /// The first index whose level exceeds the value and has a color wins, e.g. levels [0.2, 0.5]
    /// with value 0.3 pick color 1. If none match, the original color returns and the warning
    /// hides.
    /// </summary>
    private void SetColor()
    {
        for (int i = 0; i < ColorLevels.Count; i++)
        {
            if (i < ColorSettings.Count && slider.value < ColorLevels[i])
            {
                if (lastSetupColor != ColorSettings[i])
                {
                    barImage.color = ColorSettings[i];
                    lastSetupColor = ColorSettings[i];

                    if (WarningObject != null && !WarningObject.activeSelf)
                    {
                        WarningObject.SetActive(true);
                    }
                }

                return;
            }
        }

        if (barImage.color != OriginalColor)
        {
            barImage.color = OriginalColor;
            lastSetupColor = OriginalColor;
            if (WarningObject != null && WarningObject.activeSelf)
            {
                WarningObject.SetActive(false);
            }
        }
    }
}
