/*
 * Keeps per-pilot battle statistics: kills, best kill streak, current streak count, damage dealt
 * and zone captures. Each is a dictionary keyed by pilot id and mirrored into Photon room custom
 * properties under "pilotId::Field". AddRecord seeds a pilot's local value from the room property
 * the first time that pilot is seen, so counting continues from the shared total. Each Add method
 * then schedules a write of the new total after 0.2 seconds. UpdatePlayerRecord pulls every value
 * back from the room, and GetGSFormatRecord merges the dictionaries into one record per pilot for
 * the result report.
 */
using UnityEngine;
using System.Collections;
using ExitGames.Client.Photon;
using System.Collections.Generic;

namespace DraraVan
{
    public class PlayerRecordControl : MonoBehaviour
    {
        public static PlayerRecordControl Instance;
        // 0 = Add, 1 = Set
        private enum RecordMethod { Add = 0, Set = 1 }

        private Dictionary<string, int> Kills = new Dictionary<string, int>();
        private Dictionary<string, int> KillsStreak = new Dictionary<string, int>();
        /// <summary>
        /// This holds the current run of kills. It is updated only locally and is never written to
        /// the room here, while KillsStreak keeps the best run.
        /// </summary>
        private Dictionary<string, int> KillsStreakCount = new Dictionary<string, int>();
        private Dictionary<string, int> DamageDealts = new Dictionary<string, int>();
        private Dictionary<string, int> Captures = new Dictionary<string, int>();

        // 避免頻繁提交資料
        private YieldInstruction processBuffTime = new WaitForSeconds(0.2f);

        // One pending write per record (pilotId::Field): a newer value of that record replaces it.
        private Dictionary<string, Coroutine> writeToServerJobs = new Dictionary<string, Coroutine>();
        /// <summary>
        /// GetGSFormatRecord clears and refills this same dictionary, so its returned reference
        /// changes on the next call.
        /// </summary>
        private Dictionary<string, PlayerRecordGSData> requestRecords = new Dictionary<string, PlayerRecordGSData>();

        [SerializeField]
        private bool showLog;

        /// <summary>
        /// GameOver waits while this is true before reporting the final result.
        /// </summary>
        public bool IsWritingData { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        public void AddDamageDealt(string pilotId, int damage)
        {
            // 對特定dictionary進行add動作
            // 以對Photon進行更新
            string storeKey = string.Format("{0}::{1}", pilotId, "DamageDealt");

            // The record is updated before the write is scheduled, so the coroutine receives the
            // new total as a value.
            AddRecord(pilotId, damage, DamageDealts, storeKey);

            if (showLog)
            {
                Debug.Log(pilotId + " damage dealt: " + DamageDealts[pilotId]);
            }

            // Stopping the pending write for this key means a burst of hits within 0.2 s sends
            // only the latest total.
            if (writeToServerJobs.ContainsKey(storeKey))
            {
                StopCoroutine(writeToServerJobs[storeKey]);
            }
            writeToServerJobs[storeKey] = StartCoroutine(WriteScoreToServer(storeKey, DamageDealts[pilotId]));
        }

        public void AddKill(string pilotId)
        {
            string storeKey = string.Format("{0}::{1}", pilotId, "Kills");
            string storeStreakKey = string.Format("{0}::{1}", pilotId, "KillsStreak");
            string storeStreakCountKey = string.Format("{0}::{1}", pilotId, "KillsStreakCount");

            AddRecord(pilotId, 1, Kills, storeKey);
            // 算是個 cache buffer 讓不連續擊殺充值
            // 以擇優記錄
            AddRecord(pilotId, 1, KillsStreakCount, storeStreakCountKey, RecordMethod.Add);

            // The best streak is raised only when the current run beats it. For example, runs of 3
            // kills then a reset then 2 kills leave KillsStreak at 3, because 2 is not greater
            // than 3.
            if (!KillsStreak.ContainsKey(pilotId) || KillsStreakCount[pilotId] > KillsStreak[pilotId])
            {
                AddRecord(pilotId, KillsStreakCount[pilotId], KillsStreak, storeStreakKey, RecordMethod.Set);
            }

            if (showLog)
            {
                Debug.Log(pilotId + " kills: " + Kills[pilotId]);
            }

            if (writeToServerJobs.ContainsKey(storeKey))
            {
                StopCoroutine(writeToServerJobs[storeKey]);
            }
            writeToServerJobs[storeKey] = StartCoroutine(WriteScoreToServer(storeKey, Kills[pilotId]));
            // The streak write is not stored in writeToServerJobs, so it is never cancelled by a
            // later kill.
            StartCoroutine(WriteScoreToServer(storeStreakKey, KillsStreak[pilotId]));
        }

        public void ResetKillStreakCount(string pilotId)
        {
            string storeStreakCountKey = string.Format("{0}::{1}", pilotId, "KillsStreakCount");
            // Set with 0 seeds the pilot entry if it is missing, then zeroes the current run. The
            // best streak is unchanged.
            AddRecord(pilotId, 0, KillsStreakCount, storeStreakCountKey, RecordMethod.Set);
        }

        public void AddCapture(string pilotId)
        {
            string storeKey = string.Format("{0}::{1}", pilotId, "Captures");

            AddRecord(pilotId, 1, Captures, storeKey);

            if (showLog)
            {
                Debug.Log(pilotId + " captures: " + Captures[pilotId]);
            }

            if (writeToServerJobs.ContainsKey(storeKey))
            {
                StopCoroutine(writeToServerJobs[storeKey]);
            }
            writeToServerJobs[storeKey] = StartCoroutine(WriteScoreToServer(storeKey, Captures[pilotId]));
        }

        public void RemovePilotData(string pilotId)
        {
            // Only the local dictionaries are emptied. The room properties stay, so a later
            // AddRecord for the same pilot seeds again from them.
            if (Kills.ContainsKey(pilotId))
            {
                Kills.Remove(pilotId);
            }
            if (KillsStreak.ContainsKey(pilotId))
            {
                KillsStreak.Remove(pilotId);
            }
            if (KillsStreakCount.ContainsKey(pilotId))
            {
                KillsStreakCount.Remove(pilotId);
            }
            if (DamageDealts.ContainsKey(pilotId))
            {
                DamageDealts.Remove(pilotId);
            }
            if (Captures.ContainsKey(pilotId))
            {
                Captures.Remove(pilotId);
            }
        }

        private IEnumerator WriteScoreToServer(string storeKey, int score)
        {
            IsWritingData = true;

            // This wait is the debounce window that a newer call for the same key can cancel.
            yield return processBuffTime;

            // If the room is gone when the wait ends, nothing is sent.
            if (PhotonNetwork.room == null)
            {
                yield break;
            }

            Room room = PhotonNetwork.room;
            ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable();

            customProperties.Add(storeKey, score);
            room.SetCustomProperties(customProperties);

            IsWritingData = false;
        }

        private void AddRecord(string pilotId, int score, Dictionary<string, int> records, string photonPropertyKey, RecordMethod method = RecordMethod.Add)
        {
            if (!records.ContainsKey(pilotId))
            {
                // A pilot's first record needs PhotonNetwork.room to be non-null, since the room
                // properties are read here. A stored value is cast straight to int.
                if (PhotonNetwork.room.CustomProperties.ContainsKey(photonPropertyKey))
                {
                    records.Add(pilotId, (int)PhotonNetwork.room.CustomProperties[photonPropertyKey]);
                }
                else
                {
                    records.Add(pilotId, 0);
                }
            }

            if (method == RecordMethod.Add)
            {
                records[pilotId] += score;
            }
            else if (method == RecordMethod.Set)
            {
                records[pilotId] = score;
            }
        }

        public Dictionary<string, PlayerRecordGSData> GetGSFormatRecord()
        {
            // Each call rebuilds the pilot entries from scratch. A pilot missing from one
            // dictionary keeps that field's default value.
            requestRecords.Clear();

            AddGSRecord(requestRecords, Kills, "kill");
            AddGSRecord(requestRecords, KillsStreak, "kill_streak");
            AddGSRecord(requestRecords, DamageDealts, "damage");
            AddGSRecord(requestRecords, Captures, "capture");

            return requestRecords;
        }

        public void UpdatePlayerRecord()
        {
            // Format keys must match the write keys, so damage uses the singular "DamageDealt".
            // KillsStreakCount is not fetched.
            FetchDataFromPhotonServer(Kills, "{0}::Kills");
            FetchDataFromPhotonServer(KillsStreak, "{0}::KillsStreak");
            FetchDataFromPhotonServer(DamageDealts, "{0}::DamageDealt");
            FetchDataFromPhotonServer(Captures, "{0}::Captures");
        }

        private void FetchDataFromPhotonServer(Dictionary<string, int> records, string propertyName)
        {
            foreach (string pilotId in MatchmakingControl.Instance.PlayerMechs.Keys)
            {
                // The {0} becomes the pilot id, for example "p1::Kills".
                string targetProperty = string.Format(propertyName, pilotId);

                // A pilot with no room property is reset to 0 locally, even if a local value
                // exists.
                if (!PhotonNetwork.room.CustomProperties.ContainsKey(targetProperty))
                {
                    if (!records.ContainsKey(pilotId))
                    {
                        records.Add(pilotId, 0);
                    }
                    else
                    {
                        records[pilotId] = 0;
                    }

                    continue;
                }

                if (!records.ContainsKey(pilotId))
                {
                    records.Add(pilotId, (int)PhotonNetwork.room.CustomProperties[targetProperty]);
                    continue;
                }

                records[pilotId] = (int)PhotonNetwork.room.CustomProperties[targetProperty];
            }
        }

        private void AddGSRecord(Dictionary<string, PlayerRecordGSData> GSRecords, Dictionary<string, int> record, string dataField)
        {
            foreach (var item in record)
            {
                if (!GSRecords.ContainsKey(item.Key))
                {
                    GSRecords.Add(item.Key, new PlayerRecordGSData() { playerId = item.Key });
                }

                PlayerRecordGSData data = GSRecords[item.Key];

                if (dataField == "kill")
                {
                    data.kill = item.Value;
                }
                else if (dataField == "kill_streak")
                {
                    data.kill_streak = item.Value;
                }
                else if (dataField == "damage")
                {
                    data.damage = item.Value;
                }
                else if (dataField == "capture")
                {
                    data.capture = item.Value;
                }

                // The entry is written back after the field is set, so the stored record carries
                // the new value.
                GSRecords[item.Key] = data;
            }
        }
    }
}
