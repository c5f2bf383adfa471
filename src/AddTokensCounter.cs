/*
 * Keeps one countdown as a deadline on the unscaled real-time clock, set by SetCounter and read
 * back as remaining whole seconds.
 */
using UnityEngine;

public class AddTokensCounter : MonoBehaviour
{
    public static AddTokensCounter Instance;

    long remainTime = 0;

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        Instance = null;
    }

    public void SetCounter(long time)
    {
        // Passing -1 leaves the current deadline as it is.
        if (time == -1) return;

        remainTime = (long)(Time.realtimeSinceStartup + time);
    }

    public long GetRemainTime()
    {
        return (long)(remainTime - Time.realtimeSinceStartup);
    }
}
