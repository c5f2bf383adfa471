/*
 * Places a UI element over a world-space target in each LateUpdate by projecting the target
 * through a camera into canvas coordinates. A horizontal facing test hides the element when the
 * target is behind the camera or far to its side. Display decides whether the element may show at
 * all while the target is faced. The camera transform comes from SpecifyCamera or from the object
 * tagged MainCamera, and the projecting Camera comes from SpecifyCamera or Camera.main.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class ConvertToScreenUI : MonoBehaviour
{
    public bool IsInScreen { get; private set; }
    public bool IsDisplaying { get; private set; }

    public Transform Target;
    public RectTransform CanvasRect;
    public Vector2 PositionAdjustion;
    public RectTransform UIComponent;
    public bool IsUpdatePosition = true;
    public bool IsUpdateManually;

    private Transform _cameraTrans;

    protected Camera cam;

    protected Transform cameraTrans
    {
        get
        {
            // Looked up once and then cached; SpecifyCamera replaces it.
            if (_cameraTrans == null)
            {
                _cameraTrans = GameObject.FindWithTag("MainCamera").transform;
            }
            return _cameraTrans;
        }
    }

    private RectTransform selfTransform;
    private bool forceEnable;

    protected Vector3 noUpVector = new Vector3(1f, 0f, 1f);
    private Vector3 heading;

    protected virtual void Awake()
    {
        selfTransform = GetComponent<RectTransform>();
    }

    private void LateUpdate()
    {
        // With IsUpdateManually set, the caller positions the element itself through
        // SetUIPosition.
        if (Target == null || IsUpdateManually)
        {
            return;
        }

        // Flattened onto the ground plane but not renormalized. With a pitched camera its length
        // is below 1, so the 0.5 threshold below demands a tighter angle.
        var camForward = Vector3.Scale(cameraTrans.forward, noUpVector);

        var worldPosition = Target.position;
        var dir = worldPosition;
        dir.y = cameraTrans.position.y;
        heading = (dir - cameraTrans.position).normalized;

        if (UIComponent != null)
        {
            // With a level camera, a dot above 0.5 means the target lies within 60 degrees of the
            // view direction horizontally.
            if (Vector3.Dot(camForward, heading) > 0.5f)
            {
                IsUpdatePosition = true;
                // Facing the target makes the element visible only if Display(true) last set
                // forceEnable.
                UIComponent.gameObject.SetActive(forceEnable);
                IsInScreen = true;
            }
            else
            {
                IsUpdatePosition = false;
                UIComponent.gameObject.SetActive(false);
                IsInScreen = false;
            }
        }

        if (!IsUpdatePosition)
        {
            return;
        }

        // The offset is added in world units, on x and y only.
        worldPosition = new Vector3(worldPosition.x + PositionAdjustion.x, worldPosition.y + PositionAdjustion.y, worldPosition.z);

        this.SetUIPosition(worldPosition);
    }

    public void SpecifyCamera(Transform camera)
    {
        _cameraTrans = camera;
        cam = camera.GetComponent<Camera>();
    }

    public void SetUIPosition(Vector3 worldPosition)
    {
        selfTransform.anchoredPosition = this.GetUIPosition(worldPosition, CanvasRect);
    }

    public Vector2 GetUIPosition(Vector3 worldPosition, RectTransform UICanvas)
    {
        if (cam == null)
        {
            cam = Camera.main;
            if (cam == null)
            {
                return Vector2.zero;
            }
        }

        return ConvertToUIPosition(cam, worldPosition, UICanvas);
    }

    public static Vector2 ConvertToUIPosition(Camera _cam, Vector3 worldPosition, RectTransform canvas)
    {
        Vector3 viewportPos = _cam.WorldToViewportPoint(worldPosition);
        // Maps viewport 0..1 onto a canvas whose origin is its center. On a 1334 by 750 canvas,
        // viewport (0.75, 0.5) gives (333.5, 0).
        return new Vector2((viewportPos.x * canvas.sizeDelta.x) - (canvas.sizeDelta.x * 0.5f),
                            (viewportPos.y * canvas.sizeDelta.y) - (canvas.sizeDelta.y * 0.5f));
    }

    public void Display(bool isDisplay)
    {
        IsUpdatePosition = isDisplay;
        forceEnable = isDisplay;
        if (isDisplay)
        {
            OnDisplayed();
        }

        // IsDisplaying changes only while the target is in front and a UIComponent is set.
        if (IsInScreen && UIComponent != null)
        {
            UIComponent.gameObject.SetActive(isDisplay);
            IsDisplaying = isDisplay;
        }
    }

    protected virtual void OnDisplayed() { }
}
