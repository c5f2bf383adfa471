/*
 * Odin-serialized asset giving one part ID a dictionary of obtainable item arrays; each entry
 * holds item ID, amount and percent.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

[ShowOdinSerializedPropertiesInInspector]
[CreateAssetMenu(menuName = "Data/SellPart", fileName = "SellPart")]

public class SellPartData : Sirenix.OdinInspector.SerializedScriptableObject
{
    public int PartId;
    public Dictionary<int, ObtainItem[]> ObtainItems;
}

public class ObtainItem
{
    public int ID;
    public int Amount;
    public float Percent;
}
