/*
 * Returns its transform to the named pool after DespawnDelay seconds of enabled, unpaused time;
 * Despawn can also be called directly.
 */
using PathologicalGames;
using UnityEngine;

public class Despawner : MonoBehaviour
{
    public float DespawnDelay;
    public string PoolName = "FX";
    public bool IsPaused;
    public bool ResetParent;

    private float timePassthrough;
    private bool isDespawned;

    /// <summary>
    /// Resets on every enable so that a pooled instance times out again each time it is reused.
    /// </summary>
    public void OnEnable()
    {
        timePassthrough = 0.0f;
        isDespawned = false;
    }

    private void Update()
    {
        if(!IsPaused)
            timePassthrough += Time.deltaTime;

        if(!isDespawned && timePassthrough >= DespawnDelay)
        {
            Despawn();
        }
    }

    public void Despawn()
    {
        if(PoolManager.Pools.ContainsKey(PoolName))
        {
            if(ResetParent)
            {
                PoolManager.Pools[PoolName].Despawn(transform, null);
            }
            else
            {
                PoolManager.Pools[PoolName].Despawn(transform);
            }
        }
        
        // Set even when the pool is absent, so that Update stops retrying.
        isDespawned = true;
    }
}
