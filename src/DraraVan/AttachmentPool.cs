/*
 * Keeps one attachment pool alive across scene loads and indexes its child objects by name, so
 * other code can find attachment prefabs through the static instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DraraVan
{
    public class AttachmentPool : ExoPool
    {
        public static AttachmentPool Instance;
        /// <summary>
        /// The first instance becomes the shared one and survives scene loads; any later copy
        /// destroys its own game object, so Instance keeps pointing at the first.
        /// </summary>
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

    public abstract class ExoPool : MonoBehaviour
    {
        public Dictionary<string, GameObject> Pool = new Dictionary<string, GameObject>();
        private bool isInitialed;

        /// <summary>
        /// Only direct children are added, keyed by object name. The flag makes repeat calls do
        /// nothing. Two children with the same name make Dictionary.Add throw.
        /// </summary>
        public void Init()
        {
            if (isInitialed)
                return;

            isInitialed = true;
            foreach (Transform tf in transform)
            {
                Pool.Add(tf.name, tf.gameObject);
            }
        }
    }
}
