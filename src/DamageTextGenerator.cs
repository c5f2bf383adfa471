/*
 * Shows floating damage numbers taken from a pool named FX. Spawn adds damage into one running
 * total per target kind and remembers the latest hit position. Update turns each nonzero total
 * into a pooled text once it has gathered for 0.3 seconds. Despawn then moves that text across the
 * canvas, fades it out and returns it to the pool. Instance is set in Start, so callers can reach
 * the generator through it only after that.
 */
using System.Collections;
using PathologicalGames;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

public class DamageTextGenerator : MonoBehaviour
{
    public enum DamageTarget
    {
        Vehicle,
        Attachment,
        Length,
    };

    public RectTransform CanvasRect;

    public Vector2 StartPosition;
    public Vector2 EndPosition;
    public AnimationCurve TweenPositionCurve;
    public AnimationCurve TweenFadeoutCurve;

    public float MoveDurationModifier = 1f;
    public float FadeoutDurationModifier = 1f;

    public static DamageTextGenerator Instance;

    private readonly Dictionary<RectTransform, Text> damageTextCache = new Dictionary<RectTransform, Text>();
    /// <summary>
    /// Indexed by target kind: yellow for Vehicle, white for Attachment.
    /// </summary>
    private readonly Color[] damageColor = new Color[] { Color.yellow, Color.white };

    private Camera cam;
    private Transform cameraTrans;

    private int[] damageQueue;
    private float[] timePassthrough;
    private Vector3[] damagePosition;
    private Transform mTransform;
    private int damageQueueLength;
    private float lastSpawnTime;

    void Start()
    {
        Instance = this;
        cam = Camera.main;
        cameraTrans = Camera.main.transform;
        mTransform = transform;

        // Length counts the kinds, so each array has one slot per DamageTarget, indexed by the int
        // passed to Spawn.
        damageQueueLength = (int)DamageTarget.Length;
        damageQueue = new int[damageQueueLength];
        timePassthrough = new float[damageQueueLength];
        damagePosition = new Vector3[damageQueueLength];
    }

    void OnDestroy()
    {
        Instance = null;
    }

    public void Spawn(int damage, Vector3 position, int damageTarget)
    {
        if (!PoolManager.Pools.ContainsKey("FX"))
        {
            Debug.LogWarning("Can not find FX pool.");
            return;
        }

        if (cam == null)
        {
            cam = Camera.main;
            cameraTrans = cam.transform;
        }

        // Hits are summed rather than queued, and only the last position is kept for the text.
        damageQueue[damageTarget] += damage;
        damagePosition[damageTarget] = position;
    }

    void Update()
    {
        for (int i = 0; i < damageQueueLength; i++)
        {
            if (damageQueue[i] != 0)
            {
                // Each kind gathers for 0.3 seconds, and no two texts appear within 0.3 seconds of
                // each other across kinds. For example, hits of 10, 15 and 5 inside that window
                // show a single "30".
                if (timePassthrough[i] >= 0.3f && Time.time - lastSpawnTime >= 0.3f)
                {
                    timePassthrough[i] = 0;

                    lastSpawnTime = Time.time;
                    var damageText = (RectTransform)PoolManager.Pools["FX"].Spawn("Damage Text", Vector3.zero, Quaternion.identity, mTransform);
                    // Pooled objects are reused, so each text's Text component is looked up once
                    // and cached by its transform.
                    if (!damageTextCache.ContainsKey(damageText))
                    {
                        damageTextCache.Add(damageText, damageText.GetComponent<Text>());
                    }

                    damageTextCache[damageText].color = damageColor[i];
                    damageTextCache[damageText].text = damageQueue[i].ToString();

                    StartCoroutine(Despawn(damageTextCache[damageText], damagePosition[i]));
                    damageQueue[i] = 0;
                }
                // The timer runs only while damage is pending, and it restarts after each text.
                timePassthrough[i] += Time.deltaTime;
            }
        }
    }

    IEnumerator Despawn(Text text, Vector3 position)
    {
        var t = 0f;
        var textTransform = (RectTransform)text.transform;
        var color = text.color;

        // The canvas position is computed once at spawn, so the text does not follow later camera
        // moves.
        var damagePosition = ConvertToScreenUI.ConvertToUIPosition(cam, position, CanvasRect);
        var randomEndPosition = damagePosition + EndPosition;

        textTransform.anchoredPosition = damagePosition + StartPosition;
        while (t < 1f)
        {
            var targetDir = position - cameraTrans.position;
            // The text is hidden while the hit point lies almost exactly in the plane through the
            // camera perpendicular to its view direction.
            if (Math.Abs(Vector3.Dot(cameraTrans.forward, targetDir)) < 0.001f)
            {
                text.enabled = false;
            }
            else
            {
                text.enabled = true;
            }

            // Lerping from the current position rather than the start eases the move toward the
            // end point. The loop lasts one second of t, and modifiers above 1 run the curves
            // faster.
            textTransform.anchoredPosition = Vector2.Lerp(textTransform.anchoredPosition, randomEndPosition, TweenPositionCurve.Evaluate(t * MoveDurationModifier));
            color.a = Mathf.Lerp(1f, 0f, TweenFadeoutCurve.Evaluate(t * FadeoutDurationModifier));
            text.color = color;

            t += Time.deltaTime;

            yield return null;
        }

        PoolManager.Pools["FX"].Despawn(textTransform);
        // Cleared after despawn so that a reused text starts empty.
        text.text = string.Empty;
    }
}
