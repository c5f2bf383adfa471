/*
 * Each frame, moves this UI element's local y to the screen y of a fixed world point, leaving x
 * and z unchanged. The point is the offset itself in world coordinates, not relative to any
 * object.
 */
using UnityEngine;

namespace DraraVan
{
    public class WorldToViewportPosition : MonoBehaviour
    {
        [SerializeField]
        private Vector3 worldPositionOffset = Vector3.zero;

        private RectTransform rectTransform;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
        }

        private void Update()
        {
            var targetPosition = Camera.main.WorldToScreenPoint(worldPositionOffset);

            var myPosition = rectTransform.localPosition;
            myPosition.y = targetPosition.y;

            rectTransform.localPosition = myPosition;
        }
    }
}
