/*
 * Spins a UI element by adding perRotateAngle, in degrees per second on each axis, to an
 * accumulated Euler angle every frame.
 */
using UnityEngine;

public class UIRotate : MonoBehaviour
{
    [SerializeField] Vector3 perRotateAngle = Vector3.zero;
    RectTransform rectTransform;
    Vector3 rotateAngle;

    // Use this for initialization
    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    void OnEnable()
    {
        if (rectTransform != null)
            rectTransform.localRotation = Quaternion.identity;
    }

    // Update is called once per frame
    void Update()
    {
        if (rectTransform == null) return;

        // Scaling by frame time keeps the speed steady; (0,0,90) turns a quarter circle each
        // second.
        rotateAngle += perRotateAngle * Time.deltaTime;
        rectTransform.localRotation = Quaternion.Euler(rotateAngle);
    }
}
