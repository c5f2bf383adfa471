/*
 * Another data id plus raw JSON string, shaped like CraftRecipe and SellPart.
 */
using Mech.Data;
using System;
using UnityEngine;

namespace IxsaNia
{
    [System.Serializable]
    public class UpgradePart
    {
        public int DataId;
        public string JsonData;
    }
}
