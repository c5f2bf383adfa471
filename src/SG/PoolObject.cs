using UnityEngine;

namespace SG
{
    /// <summary>
    /// Attach to each pooled instances so the pool can decide to store/release them.
    /// </summary>
    [DisallowMultipleComponent()]
    [AddComponentMenu("")]
    public class PoolObject : MonoBehaviour
    {
        public string poolName; /// Name of the pool provider who owns this instance.

        public bool isPooled;  /// For debugging purpose.
    }
}
