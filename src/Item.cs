/*
 * Item data asset holding ID, name, rarity and usage amount, created from the Data/Item menu.
 */
using UnityEngine;
using Sirenix.OdinInspector;

[ShowOdinSerializedPropertiesInInspector]
[CreateAssetMenu(menuName = "Data/Item", fileName = "Item")]
public class Item : SerializedScriptableObject {

    public int ID;
    public string Name;
    public int Rarity;
    public int UsageAmount;
    public int Amount { get; set; }

}
