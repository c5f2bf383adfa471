/*
 * While this client is master of a Photon room, scores every active player from the Ping and FPS
 * custom properties they publish, and hands the master role to the top scorer when it clearly
 * beats the current master. Update advances two timers only in that state: every 2 s it runs
 * Benchmarking, and every 60 s it asks TeamBattleScoreControl for an Update result request.
 * Pausing or losing focus runs Benchmarking with the local player excluded, which forces the
 * handover to another qualifying player. Each computed score is written back to that player as
 * BenchmarkScore.
 */
using System.Collections;
using UnityEngine;

namespace DraraVan
{
    public class MasterClientBenchmark : MonoBehaviour
    {
        string photonPropertyKeyPing = "Ping";
        string photonPropertyKeyFPS = "FPS";
        string benchmarkScoreHashName = "BenchmarkScore";
        float masterClientBenchmarkTimer;

        ExitGames.Client.Photon.Hashtable propertyHashTable;

        float resultUpdateTimer;

        void Start()
        {
            propertyHashTable = new ExitGames.Client.Photon.Hashtable { { benchmarkScoreHashName, 0 } };
        }

        void Update()
        {
            if (PhotonNetwork.room != null && PhotonNetwork.isMasterClient)
            {
                float deltaTime = Time.deltaTime;
                masterClientBenchmarkTimer += deltaTime;
                resultUpdateTimer += deltaTime;
                if (masterClientBenchmarkTimer > 2f)
                {
                    masterClientBenchmarkTimer = 0f;
                    Benchmarking();
                }
                if (resultUpdateTimer >= 60f)
                {
                    resultUpdateTimer = 0f;
                    TeamBattleScoreControl.Instance.SendBattleRequestToServer(ResultUpdateType.Update);
                }
            }
        }

        /// <summary>
        /// An ignorePlayerID of 0 or less excludes no one; a positive ID leaves that player out of
        /// scoring.
        /// </summary>
        void Benchmarking(int ignorePlayerID = 0)
        {
            PhotonPlayer chosenOne = null;
            int chosenScore = 0;
            for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
            {
                // Players missing either property, or marked inactive, are skipped and get no
                // score.
                if (PhotonNetwork.playerList[i].CustomProperties.ContainsKey(photonPropertyKeyPing)
                    && PhotonNetwork.playerList[i].CustomProperties.ContainsKey(photonPropertyKeyFPS)
                    && !PhotonNetwork.playerList[i].IsInactive
                    && (ignorePlayerID <= 0 || PhotonNetwork.playerList[i].ID != ignorePlayerID))
                {
                    int rtt = (int)PhotonNetwork.playerList[i].CustomProperties[photonPropertyKeyPing];
                    // Only milliseconds above 100 count: rtt 160 gives 60, 60/3 = 20, term 50 - 20
                    // = 30; rtt 250 or more gives 0; any rtt up to 100 keeps the full 50.
                    int pingPenaltyAmount = Mathf.Clamp(rtt, 0, rtt - 100);
                    int pingPenalty = Mathf.Clamp(50 - Mathf.RoundToInt(pingPenaltyAmount / 3f), 0, 50);
                    // The FPS part is capped at 50: 30 FPS gives round(50.1) = 50, 20 FPS gives
                    // 33, so totals run from 0 to 100.
                    int score = Mathf.Clamp(Mathf.RoundToInt(((int)PhotonNetwork.playerList[i].CustomProperties[photonPropertyKeyFPS]) * 1.67f), 0, 50) + pingPenalty;

                    propertyHashTable[benchmarkScoreHashName] = score;
                    PhotonNetwork.playerList[i].SetCustomProperties(propertyHashTable);
                    // The first player seeds the best score and later ones replace it only when
                    // strictly higher, so ties keep the earlier player; if player 0 is skipped,
                    // the best starts at 0 and needs a positive score.
                    if (i == 0)
                    {
                        chosenOne = PhotonNetwork.playerList[i];
                        chosenScore = score;
                    }
                    else if (score > chosenScore)
                    {
                        chosenOne = PhotonNetwork.playerList[i];
                        chosenScore = score;
                    }
                }
            }

            if (PhotonNetwork.room == null)
            {
                return;
            }
            // A master without a published BenchmarkScore counts as 0.
            int masterClientScore = PhotonNetwork.masterClient.CustomProperties.ContainsKey(benchmarkScoreHashName) ? (int)PhotonNetwork.masterClient.CustomProperties[benchmarkScoreHashName] : 0;
            if (chosenOne != null && PhotonNetwork.room.MasterClientId != chosenOne.ID)
            {
                // The role moves only if the gap exceeds 5 points or the current master is the
                // excluded player: master 60 against best 64 stays, against 66 switches.
                if (Mathf.Abs(masterClientScore - chosenScore) > 5 || PhotonNetwork.room.MasterClientId == ignorePlayerID)
                {
                    PhotonNetwork.SetMasterClient(chosenOne);
                    // Flushes the queued request at once instead of waiting for the next regular
                    // send.
                    PhotonNetwork.SendOutgoingCommands();
                }
            }
        }

        void OnApplicationPause(bool paused)
        {
            // The local ID is excluded, so the role goes to the best other player regardless of
            // the 5-point margin.
            if (paused && PhotonNetwork.room != null && PhotonNetwork.isMasterClient)
            {
                Benchmarking(PhotonNetwork.player.ID);
            }
        }

        void OnApplicationFocus(bool focus)
        {
            if (!focus && PhotonNetwork.room != null && PhotonNetwork.isMasterClient)
            {
                Benchmarking(PhotonNetwork.player.ID);
            }
        }
    }
}
