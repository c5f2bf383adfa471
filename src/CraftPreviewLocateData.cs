/*
 * Looks up preview positions per model from a dictionary filled in the inspector and keyed by
 * model name. A static Instance, set in Awake and cleared in OnDestroy, exposes the lookups. An
 * unknown key logs a warning and returns a fallback position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

public class CraftPreviewLocateData : SerializedMonoBehaviour
{
    [SerializeField]
    private Dictionary<string, LocateData> locateData = new Dictionary<string, LocateData>();
    /// <summary>
    /// Fallback root position for a model with no entry.
    /// </summary>
    private LocatePosition defaultRootPosition = new LocatePosition(-16f, 247f, -483f);
    
    private LocatePosition defaultModelPosition;
    public static CraftPreviewLocateData Instance;
    private void Awake()
    {
        Instance = this;
    }
    private void OnDestroy()
    {
        Instance = null;
    }
    public LocatePosition GetRootPosition(string model)
    {
        if (!this.locateData.ContainsKey(model))
        {
            Debug.LogWarning("Invalid model: " + model);
            return this.defaultRootPosition;
        }
        return this.locateData[model].RootPosition;
    }
    public LocatePosition GetModelPosition(string model)
    {
        if (!this.locateData.ContainsKey(model))
        {
            Debug.LogWarning("Invalid model: " + model);
            // Nothing in this class assigns defaultModelPosition, so this fallback is zero on all
            // three axes.
            return this.defaultModelPosition;
        }
        return this.locateData[model].ModelPosition;
    }
}
