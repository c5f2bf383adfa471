/*
 * Pairs the root and model preview positions stored for one model key.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

[Serializable]
public class LocateData
{
    public LocatePosition RootPosition;
    public LocatePosition ModelPosition;
}
