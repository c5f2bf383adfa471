/*
 * Spawns the local player's mech over the network and points the camera at it. SpawnPlayerMech
 * waits until the player's team, spawn slot and id properties are set, then instantiates the
 * networked mech at the team's spawn point with those values as instantiation data. It waits for
 * the mech's definition to be filled in, then sets the camera target and schedules any unwatched
 * tips. A static Instance is set in Awake and cleared in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using Mech.Data;
using UnityEngine;

namespace DraraVan
{
    public class MechSpawnControl : MonoBehaviour
    {
        public static MechSpawnControl Instance;

        [SerializeField]
        private Transform[] team0SpawnPoints;

        [SerializeField]
        private Transform[] team1SpawnPoints;

        private GameObject currentPlayerMech { get; set; }

        private void Awake()
        {
            Instance = this;
        }

        public void OnDestroy()
        {
            Instance = null;
        }

        public Transform GetSpawnPoint(int team, int index)
        {
            // Team 0 uses its own list; any other team number falls through to the team 1 list.
            switch(team)
            {
                case 0:
                    return team0SpawnPoints[index];

                default:
                    return team1SpawnPoints[index];
            }
        }

        public IEnumerator SpawnPlayerMech(int mechIndex)
        {
            WaitForSeconds wait = new WaitForSeconds(0.1f);
            var player = PhotonNetwork.player;
            
            while(!player.CustomProperties.ContainsKey("Team") || (!player.CustomProperties.ContainsKey("SpawnPointIndex") || !player.CustomProperties.ContainsKey("GameSparksPlayerId")))
            {
                // Properties are rechecked every 0.1 s rather than every frame.
                yield return wait;
            }

            int team = (int)player.CustomProperties["Team"];
            int spawnPointIndex = (int)player.CustomProperties["SpawnPointIndex"];
            string gameSparksPlayerId = player.CustomProperties["GameSparksPlayerId"].ToString();

            // Sent as Photon instantiation data, so every client that creates this mech receives
            // the chosen mech index, team, spawn slot and player id.
            object[] param = new object[]
                {
                    mechIndex,
                    team,
                    spawnPointIndex,
                    gameSparksPlayerId,
                    false
                };

            var spawnPoint = team == 0 ? team0SpawnPoints[spawnPointIndex] : team1SpawnPoints[spawnPointIndex];

            currentPlayerMech = PhotonNetwork.Instantiate("Exobot", 
                                spawnPoint.position, 
                                spawnPoint.rotation, 
                                0,
                                param);

            // Definition is null until it is filled in after instantiation, and the camera is set
            // up only once it is present.
            while(currentPlayerMech.GetComponent<MechInfo>().Definition == null)
            {
                yield return null;
            }

            Camera.main.GetComponent<CameraController>().SetupTarget(currentPlayerMech.transform);

            // Each tip is shown only if not yet watched, after its own delay of 3 s or 15 s from
            // spawning.
            if(BattleTip.Instance != null && !BattleTip.Instance.IsWatchedTip(BattleTip.TipDefine.HowToPlay))
            {
                StartCoroutine(DisplayHowToPlayTip());
            }

            if (BattleTip.Instance != null && !BattleTip.Instance.IsWatchedTip(BattleTip.TipDefine.BattleGoal))
            {
                StartCoroutine(DisplayBattleGoalTip());
            }
        }

        private IEnumerator DisplayHowToPlayTip()
        {
            yield return new WaitForSeconds(3.0f);
            BattleTip.Instance.ShowTip(BattleTip.TipDefine.HowToPlay, true);
        }

        private IEnumerator DisplayBattleGoalTip()
        {
            yield return new WaitForSeconds(15.0f);
            BattleTip.Instance.ShowTip(BattleTip.TipDefine.BattleGoal, true);
        }
    }
}
