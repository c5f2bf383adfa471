/*
 * Asset mapping each tutorial chapter to its ordered step data; Odin serializes the dictionary,
 * which Unity cannot.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using System.Collections.Generic;


[ShowOdinSerializedPropertiesInInspector]
[CreateAssetMenu(menuName = "Data/Tutorial", fileName = "TutorialStep")]
public class TutorialStepList : SerializedScriptableObject
{
    public enum TutorialStepType
    {
        Dialog,
        Click
    }

    public Dictionary<TutorialChapter, TutorialStepData[]> StepDict;
}
