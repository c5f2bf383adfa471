/*
 * Holds one EquippableGrids view per equip side, keyed with the EquipSide comparer, and fills the
 * views from a mech's grid data. SetupGrid passes each side its data, or null when the mech has
 * none for that side, and then shows the object. Close hides it.
 */
using System.Collections.Generic;
using Mech.Data;
using Sirenix.OdinInspector;
using UnityEngine;

public class EquippableGridControl : SerializedMonoBehaviour
{
    [SerializeField]
    protected Dictionary<EquipSide, EquippableGrids> gridsDict = new Dictionary<EquipSide, EquippableGrids>(ExobotComparers.EquipSide);
    public EquippableGrids GetEquippableGrid(EquipSide side)
    {
        // The indexer throws KeyNotFoundException for a side that was not assigned in the
        // inspector.
        return gridsDict[side];
    }
    public void SetupGrid(PlayerMech playerVehicle)
    {
        // All four sides must be present in gridsDict, because each one is indexed directly.
        if (playerVehicle.Vehicle.EquippableGrids.ContainsKey(EquipSide.Front))
        {
            gridsDict[EquipSide.Front].Setup(playerVehicle.Vehicle.EquippableGrids[EquipSide.Front]);
        }
        else
        {
            gridsDict[EquipSide.Front].Setup(null);
        }
        if (playerVehicle.Vehicle.EquippableGrids.ContainsKey(EquipSide.Back))
        {
            gridsDict[EquipSide.Back].Setup(playerVehicle.Vehicle.EquippableGrids[EquipSide.Back]);
        }
        else
        {
            gridsDict[EquipSide.Back].Setup(null);
        }
        if (playerVehicle.Vehicle.EquippableGrids.ContainsKey(EquipSide.Left))
        {
            gridsDict[EquipSide.Left].Setup(playerVehicle.Vehicle.EquippableGrids[EquipSide.Left]);
        }
        else
        {
            gridsDict[EquipSide.Left].Setup(null);
        }
        if (playerVehicle.Vehicle.EquippableGrids.ContainsKey(EquipSide.Right))
        {
            gridsDict[EquipSide.Right].Setup(playerVehicle.Vehicle.EquippableGrids[EquipSide.Right]);
        }
        else
        {
            gridsDict[EquipSide.Right].Setup(null);
        }

        gameObject.SetActive(true);
    }
    public void Close()
    {
        gameObject.SetActive(false);
    }
}
