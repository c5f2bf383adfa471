// Stand-in for Pool Manager (PathologicalGames), a small working one: a SpawnPool component registers
// itself in PoolManager.Pools under its poolName when it wakes; Spawn reuses a despawned instance of
// the prefab or instantiates a new one (under the given parent, else under the pool), activates it
// and sends OnSpawned to its behaviours; Despawn deactivates it for reuse. Preloading is recorded,
// not done: Spawn instantiates on demand what a preload would have made beforehand.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public static class PoolManager
    {
        public static readonly Dictionary<string, SpawnPool> Pools = new Dictionary<string, SpawnPool>();

        static PoolManager()
        {
            Host.ResetHooks += () => Pools.Clear();
        }
    }

    /// <summary>The prefab pools are kept by prefab name, as the scripts look them up.</summary>
    public class SpawnPool : MonoBehaviour
    {
        /// <summary>Host-facing: the name the pool registers under (the object's name when empty).</summary>
        public string poolName = "";
        [System.NonSerialized]
        public readonly Dictionary<string, PrefabPool> prefabPools = new Dictionary<string, PrefabPool>();

        void Awake()
        {
            if (string.IsNullOrEmpty(poolName)) poolName = name;
            PoolManager.Pools[poolName] = this;
        }

        void OnDestroy()
        {
            if (PoolManager.Pools.TryGetValue(poolName, out var p) && p == this) PoolManager.Pools.Remove(poolName);
        }

        public void CreatePrefabPool(PrefabPool prefabPool)
        {
            prefabPools.Add(prefabPool.prefab.name, prefabPool);
        }

        public PrefabPool GetPrefabPool(Transform prefab)
        {
            return prefabPools.TryGetValue(prefab.name, out var pool) ? pool : null;
        }

        public void RefreshPreloadInstances(PrefabPool prefabPool)
        {
            // preloading is not done (see the top of the file)
        }

        public Transform Spawn(string prefabName, Vector3 pos, Quaternion rot, Transform parent = null)
        {
            if (!prefabPools.TryGetValue(prefabName, out var pool))
            {
                Debug.LogError("SpawnPool " + poolName + ": no prefab named '" + prefabName + "'");
                return null;
            }
            return Spawn(pool, pos, rot, parent);
        }

        public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot, Transform parent = null)
        {
            var pool = GetPrefabPool(prefab);
            if (pool == null)
            {
                pool = new PrefabPool(prefab);
                CreatePrefabPool(pool);
            }
            return Spawn(pool, pos, rot, parent);
        }

        Transform Spawn(PrefabPool pool, Vector3 pos, Quaternion rot, Transform parent)
        {
            var holder = parent != null ? parent : transform;
            Transform instance = null;
            while (instance == null && pool.despawned.Count > 0)
            {
                instance = pool.despawned[0];
                pool.despawned.RemoveAt(0);
            }
            if (instance == null)
            {
                instance = Instantiate(pool.prefab, pos, rot, holder);
            }
            else
            {
                instance.SetParent(holder, true);
                instance.SetPositionAndRotation(pos, rot);
            }
            pool.spawned.Add(instance);
            instance.gameObject.SetActive(true);
            foreach (var mb in instance.GetComponentsInChildren<MonoBehaviour>())
            {
                Messages.Call(mb, "OnSpawned", this);
            }
            return instance;
        }

        public void Despawn(Transform instance)
        {
            foreach (var pool in prefabPools.Values)
            {
                pool.spawned.RemoveAll(t => t == null);
                if (!pool.spawned.Remove(instance)) continue;
                pool.despawned.Add(instance);
                instance.gameObject.SetActive(false);
                return;
            }
            Debug.LogWarning("SpawnPool " + poolName + ": " + instance.name + " is not a spawned instance of this pool");
        }

        public void Despawn(Transform instance, Transform parent)
        {
            instance.SetParent(parent != null ? parent : transform, true);
            Despawn(instance);
        }
    }

    public class PrefabPool
    {
        public Transform prefab;
        public int preloadAmount = 1;
        internal readonly List<Transform> spawned = new List<Transform>();
        internal readonly List<Transform> despawned = new List<Transform>();

        public PrefabPool(Transform prefab)
        {
            this.prefab = prefab;
        }

        public void ResetPreloadedStatus()
        {
            // preloading is not done (see the top of the file)
        }
    }
}
