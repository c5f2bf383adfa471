/*
 * Keeps one vehicle pool alive across scene loads; any later copy destroys its own game object,
 * and Init fills Pool from the children by name.
 */
using UnityEngine;

namespace DraraVan
{
    public class VehiclePool : ExoPool
    {
        public static VehiclePool Instance;
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else if (Instance != this)
            {
                Destroy(gameObject);
            }
        }
    }
}
