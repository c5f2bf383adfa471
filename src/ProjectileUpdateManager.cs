/*
 * Drives per-frame updates for up to 512 IManagedUpdate items held in a fixed slot array. Schedule
 * places an item in the next free slot from a rotating cursor and records that slot by
 * UpdateEntityID. Update calls ManagedUpdate on every filled slot, and DeSchedule clears the slot
 * found through that map.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProjectileUpdateManager : MonoBehaviour
{
    public static ProjectileUpdateManager Instance;

    private IManagedUpdate[] managedUpdates;
    private Dictionary<int, int> updateEntityIndex = new Dictionary<int, int>();
    private int updateLength = 512;
    private int currentIndex = 0;
    private int failedCount = 0;
    private int maxFailedCount = 0;

    void Awake()
    {
        Instance = this;
        managedUpdates = new IManagedUpdate[updateLength];
        maxFailedCount = updateLength - 1;
    }

    void OnDestroy()
    {
        Instance = null;
    }

    void Update()
    {
        for (int i = 0; i < updateLength; i++)
        {
            if (managedUpdates[i] != null)
            {
                managedUpdates[i].ManagedUpdate(Time.deltaTime);
            }
        }
    }

    public void Schedule(IManagedUpdate update)
    {
        // An occupied slot advances the cursor and retries. After 511 occupied slots in a row, it
        // logs an error and the item is not scheduled. Each returning call advances the cursor
        // again, so skipping one full slot moves the cursor three places.
        if (managedUpdates[currentIndex] == null)
        {
            managedUpdates[currentIndex] = update;
            updateEntityIndex[update.UpdateEntityID] = currentIndex;
            failedCount = 0;
        }
        else
        {
            failedCount++;
            if (failedCount >= maxFailedCount)
            {
                Debug.LogError("Out of managed update pool, increase updateLength to solve this.");
                return;
            }
            UpdateIndex();
            Schedule(update);
        }
        UpdateIndex();
    }

    public void DeSchedule(IManagedUpdate update)
    {
        if (update == null)
        {
            return;
        }
        // The ID must have been scheduled, because the dictionary throws on an unknown key.
        managedUpdates[updateEntityIndex[update.UpdateEntityID]] = null;
    }

    private void UpdateIndex()
    {
        currentIndex++;
        if (currentIndex >= updateLength)
        {
            currentIndex = 0;
        }
    }
}
