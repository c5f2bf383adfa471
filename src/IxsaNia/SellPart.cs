/*
 * Same id-plus-JSON-text shape as CraftRecipe, kept as a separate serializable type.
 */
using Mech.Data;
using System;
using UnityEngine;

namespace IxsaNia
{
    [System.Serializable]
    public class SellPart
    {
        public int DataId;
        public string JsonData;
    }
}
