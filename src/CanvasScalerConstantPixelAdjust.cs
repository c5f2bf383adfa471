/*
 * Keeps a CanvasScaler's scale factor equal to screen width divided by a reference width, and
 * recomputes it whenever Screen.width changes. The coroutine first waits until the RectTransform
 * has a nonzero width.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasScaler))]
public class CanvasScalerConstantPixelAdjust : MonoBehaviour
{
    [SerializeField]
    private float referenceResolutionWidth;

    private CanvasScaler scaler;
    private RectTransform rectTrans;
    private float currentWidth;

    private void Start()
    {
        scaler = GetComponent<CanvasScaler>();
        rectTrans = GetComponent<RectTransform>();

        StartCoroutine(AdjustScaler());
    }

    private void Update()
    {
        if (Screen.width != currentWidth)
        {
            StartCoroutine(AdjustScaler());
        }
    }

    private IEnumerator AdjustScaler()
    {
        while (rectTrans.rect.width == 0)
        {
            yield return null;
        }

        // With a reference of 1334 and a 2668-pixel-wide screen, scaleFactor becomes 2.
        // currentWidth is set only here, so Update starts the coroutine again each frame until one
        // finishes.
        scaler.scaleFactor = Screen.width / referenceResolutionWidth;
        currentWidth = Screen.width;
    }
}
