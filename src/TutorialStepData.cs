/*
 * One authored tutorial step: the screen tag it belongs to, its kind, and either a button keyword
 * or dialog text.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;

[Serializable]
public class TutorialStepData
{
    public enum ScreenTag
    {
        HangarScreen,
        VehicleStorage,
        CraftScreen,
        LobbyScreen,
    }

    [TableColumnWidth(150, Resizable =false)]
    public ScreenTag Screen;
    [HorizontalGroup(Width = 150, MinWidth = 150)]
    public TutorialStepList.TutorialStepType Type;
    [HorizontalGroup()]
    public string Content;
}
