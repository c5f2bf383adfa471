/*
 * Shows one background object at a time, picked by UICameraBgType from a dictionary filled in the
 * Inspector. EnableBackgound hides the one shown last before showing the new one, and Close hides
 * every entry.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using System.Collections.Generic;

public class UICameraBgController : SerializedMonoBehaviour
{
    public static UICameraBgController Instance;

    /// <summary>
    /// SerializedMonoBehaviour lets Odin serialize this Dictionary, which Unity's own serializer
    /// does not handle.
    /// </summary>
    [SerializeField]
    Dictionary<UICameraBgType, GameObject> backgroundDict = new Dictionary<UICameraBgType, GameObject>();

    GameObject currentBg;

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        Instance = null;
    }

    public void EnableBackgound(UICameraBgType type)
    {
        // The old background is hidden even when the new type is missing, leaving none shown.
        if(currentBg != null)
        {
            currentBg.SetActive(false);
        }

        if (!backgroundDict.ContainsKey(type))
        {
            Debug.LogWarning("backgroundDict.ContainsKey(name) = false => " + type);
            return;
        }

        currentBg = backgroundDict[type];
        currentBg.SetActive(true);
    }

    public void Close()
    {
        // currentBg keeps its reference after Close, so the next EnableBackgound hides it again
        // harmlessly.
        foreach (var bg in backgroundDict)
        {
            bg.Value.SetActive(false);
        }
    }
}
