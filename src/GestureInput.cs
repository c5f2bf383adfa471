/*
 * Reads touch input each frame and reports drag movement to any OnDrag subscriber. Start sizes
 * per-slot arrays to MaxNumInputs and turns the percentage settings into a pixel rectangle. Update
 * records where and when each touch began. On moved or stationary phases it passes the frame delta
 * to PositionUpdated, which invokes the callback only for touches that began inside that
 * rectangle. Ending a touch sends a zero delta and sets IsFinishedDrag.
 */
using UnityEngine;

public class GestureInput : MonoBehaviour
{
    public delegate void OnPositionUpdateCallback(Vector2 deltaPosition);

    public OnPositionUpdateCallback OnSwipe;
    public OnPositionUpdateCallback OnDrag;

    /// <summary>
    /// Number of simultaneous touches tracked. Zero or less makes Update return at once. More
    /// touches than this clears every tracked finger id for that frame.
    /// </summary>
    public int MaxNumInputs = 1;
    [Range(0f, 1f)] public float MaxWidthPercentage = 1f;
    [Range(0f, 1f)] public float MaxHeightPercentage = 1f;
    [Range(0f, 1f)] public float MinWidthPercentage = 0f;
    [Range(0f, 1f)] public float MinHeightPercentage = 0f;
    public float FetchTime = 0.5f;
    public float FetchMagnitude = 150f;
    int maxWidth = 1;
    int maxHeight = 1;

    /// <summary>
    /// Set to false once a drag that began inside the rectangle is reported, and back to true when
    /// any touch ends.
    /// </summary>
    public bool IsFinishedDrag { get; private set; }

    int[] fingerIDs;
    bool[] startFrameCheck;
    Vector2[] initialTouchPositions;
    int minWidth;
    int minHeight;
    float[] touchStartTime;

    void Start()
    {
        IsFinishedDrag = true;

        if(MaxNumInputs > 0)
        {
            fingerIDs = new int[MaxNumInputs];
            startFrameCheck = new bool[MaxNumInputs];
            initialTouchPositions = new Vector2[MaxNumInputs];
            // -1 marks an empty slot, a value no active touch's finger id matches.
            for(int i = 0; i < MaxNumInputs; ++i)
                fingerIDs[i] = -1;
        }

        // Pixel bounds of the active area. On a 1920-wide screen with MinWidthPercentage 0.5 and
        // MaxWidthPercentage 1, a touch must start between x 960 and 1920.
        minWidth = Mathf.RoundToInt(Screen.width * MinWidthPercentage);
        maxWidth = Mathf.RoundToInt(Screen.width * MaxWidthPercentage);
        minHeight = Mathf.RoundToInt(Screen.height * MinHeightPercentage);
        maxHeight = Mathf.RoundToInt(Screen.height * MaxHeightPercentage);

        touchStartTime = new float[MaxNumInputs];
    }

    void Update()
    {
        if(MaxNumInputs <= 0)
            return;

        if(Input.touchCount <= MaxNumInputs)
        {
            for(int i = 0; i < Input.touchCount; ++i)
            {
                // The touch's index in this frame's touch list doubles as its slot index for start
                // time, start position and the first-frame flag.
                if(i >= 0 && i < initialTouchPositions.Length)
                    if(i < fingerIDs.Length)
                    {
                        Touch touch = Input.GetTouch(i);

                        switch(touch.phase)
                        {
                            case TouchPhase.Began:
                                touchStartTime[i] = Time.time;
                                initialTouchPositions[i] = touch.position;
                                fingerIDs[i] = touch.fingerId;
                                startFrameCheck[i] = false;
                                break;
                            case TouchPhase.Stationary:
                            case TouchPhase.Moved:
                                if(OnDrag != null)
                                {
                                    float currTime = Time.time;
                                    // The slot whose stored finger id matches this touch supplies
                                    // the start position that is checked against the active area.
                                    for(int j = 0; j < fingerIDs.Length; ++j)
                                        if(fingerIDs[j] == touch.fingerId)
                                        {
                                            Vector2 delta = touch.deltaPosition;
                                            // On the first moving frame at least one frame after
                                            // the touch began, the delta is multiplied by
                                            // Time.deltaTime; at 60 fps a 30-pixel jump becomes
                                            // 0.5. Later frames pass the raw delta.
                                            if(delta.sqrMagnitude > 0f)
                                                if(!startFrameCheck[i] && currTime - touchStartTime[i] > Time.deltaTime)
                                                {
                                                    startFrameCheck[i] = true;
                                                    delta *= Time.deltaTime;
                                                }

                                            PositionUpdated(
                                                initialTouchPositions[j],
                                                delta,
                                                OnDrag);
                                        }
                                }
                                
                                break;
                            case TouchPhase.Ended:
                                // The zero delta is sent whether or not the touch began inside the
                                // active area, so subscribers always see movement drop to zero.
                                IsFinishedDrag = true;
                                if(OnDrag != null)
                                    OnDrag(Vector2.zero);
                                break;
                        }
                    }
            }
        }
        else
        {
            // Once too many touches are down, tracking is dropped. Moves no longer match a slot
            // until a touch begins again.
            if(fingerIDs != null)
                for(int i = 0; i < fingerIDs.Length; ++i)
                    fingerIDs[i] = -1;
        }
    }

    void PositionUpdated(Vector2 initialPosition, Vector2 delta, OnPositionUpdateCallback callback)
    {
        // The bounds are inclusive and test where the touch started, not where it is now, so a
        // drag that leaves the area keeps reporting.
        if(initialPosition.x >= minWidth && initialPosition.x <= maxWidth &&
            initialPosition.y >= minHeight && initialPosition.y <= maxHeight)
        {
            IsFinishedDrag = false;
            callback(delta);
        }
    }
}
