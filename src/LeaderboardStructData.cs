/*
 * Odin-serialized asset, creatable from the Data menu, holding league data keyed by integer so the
 * dictionary shows in the inspector.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

[ShowOdinSerializedPropertiesInInspector]
[CreateAssetMenu(menuName = "Data/LeaderboardStruct", fileName = "Struct")]
public class LeaderboardStructData : SerializedScriptableObject
{
	public Dictionary<int, LeagueData> StructData;
}
