/*
 * Serializable record pairing an npc id with an array of player mechs.
 */
using UnityEngine;
using Mech.Data;
using Util;
using Mech;
using DarkTonic.MasterAudio;

[System.Serializable]
public class matchNpc
{
    [SerializeField]
    public int npcId;
    [SerializeField]
    public PlayerMech[] mechs;
}
