/*
 * Pairs a numeric data id with its raw JSON text, kept as an unparsed string.
 */
using Mech.Data;
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace IxsaNia
{
    [System.Serializable]
    public class CraftRecipe
    {
        public int DataId;
        public string JsonData;
    }
}
