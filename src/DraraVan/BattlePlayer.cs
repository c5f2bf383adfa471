/*
 * Serializable per-player battle data: team, name, pilot, mechs, and the damage counters inherited
 * from RecordableData.
 */
using System;
using UnityEngine;

namespace DraraVan
{
    [Serializable]
    public class BattlePlayer : RecordableData
    {
        public int Team;
        public string PlayerName = "Pilot001";
        public Pilot PilotData;
        public Mech.Data.PlayerMech[] Mechs;
    }

    [Serializable]
    public class RecordableData
    {
        public int DamageDealt;
        public int DamageTaken;
    }
}
