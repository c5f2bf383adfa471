/*
 * Scales the child Images found at Start by Screen.width over a reference width, and recomputes
 * whenever the screen width changes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ImageResizer : MonoBehaviour
{
    [SerializeField]
    private float referenceResolutionWidth = 1334;
    
    private RectTransform rectTrans;
    private float currentWidth;
    private Image[] images;
    private Vector2[] originalSizes;

    private void Start()
    {
        rectTrans = GetComponent<RectTransform>();
        // Inactive children are left out, and images added later are not tracked.
        images = rectTrans.GetComponentsInChildren<Image>();
        originalSizes = new Vector2[images.Length];

        for (var i = 0; i < images.Length; i++)
        {
            var rectTrans = images[i].GetComponent<RectTransform>();
            originalSizes[i] = rectTrans.sizeDelta;
        }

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

        var ratio = Screen.width / referenceResolutionWidth;

        for (var i = 0; i < images.Length; i++)
        {
            // Always scales from the sizes recorded at Start, so repeated resizes don't compound.
            // With a reference of 1334 and a 667-wide screen, 100 by 50 becomes 50 by 25.
            images[i].GetComponent<RectTransform>().sizeDelta = new Vector2(originalSizes[i].x * ratio, originalSizes[i].y * ratio);
        }

        currentWidth = Screen.width;
    }
}
