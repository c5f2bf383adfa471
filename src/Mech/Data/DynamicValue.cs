/*
 * Serializable value with minimum and maximum bounds, a level cap and a formula id.
 */
using UnityEngine;
using DraraVan;
using System;

namespace Mech.Data
{
    [Serializable]
    public struct DynamicValue
    {
        public float Min;
        public float Max;
        public float Value;
        public int MaxLevel;
        public int FormulaId;
    }
}
