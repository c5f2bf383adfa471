/*
 * Applies one of two colour sets, active or inactive, to the Button on the same GameObject.
 * SetButtonColor fills a reused ColorBlock with the four state colours from the chosen set, then
 * assigns it to the button.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonStateColor : MonoBehaviour
{
    [SerializeField] private Color activeNormalColor = Color.white;
    [SerializeField] private Color activeHighlightedColor = Color.white;
    [SerializeField] private Color activePressedColor = Color.white;
    [SerializeField] private Color activeDisableColor = Color.white;
    [SerializeField] private Color inactiveNormalColor = Color.white;
    [SerializeField] private Color inactiveHighlightedColor = Color.white;
    [SerializeField] private Color inactivePressedColor = Color.white;
    [SerializeField] private Color inactiveDisableColor = Color.white;

    /// <summary>
    /// Fetched on the first SetButtonColor call, so a Button component must be present on this
    /// GameObject by then.
    /// </summary>
    private Button button;
    private ColorBlock colorBlock;

    public void SetButtonColor(bool isActive)
    {
        if (this.button == null)
        {
            this.button = GetComponent<Button>();
        }

        this.colorBlock.normalColor = isActive ? activeNormalColor : inactiveNormalColor;
        this.colorBlock.highlightedColor = isActive ? activeHighlightedColor : inactiveHighlightedColor;
        this.colorBlock.pressedColor = isActive ? activePressedColor : inactivePressedColor;
        this.colorBlock.disabledColor = isActive ? activeDisableColor : inactiveDisableColor;
        // The multiplier and fade time are fixed for both sets. Only the four state colours
        // differ.
        this.colorBlock.colorMultiplier = 1;
        this.colorBlock.fadeDuration = 0.1f;

        this.button.colors = this.colorBlock;
    }
}
