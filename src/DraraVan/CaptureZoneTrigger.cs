/*
 * Networked capture point. The master client tracks which living entities stand in the trigger,
 * turns the per-team head count into a zone state and moves progress at 20 points per second.
 * Other clients receive State and CurrentProgress through Photon serialization and the capturing
 * team through a buffered RPC. Every client then drives its CaptureZoneComponent observers from
 * that state and drains the other team's score while the zone is held. The master also records
 * captures. Teams are 0 and 1, and -1 means no capturing team.
 */
using UnityEngine;

namespace DraraVan
{
    public class CaptureZoneTrigger : Photon.MonoBehaviour
    {
        public string CaptureZoneName;

        /// <summary>
        /// Views told about capture, progress and neutralization; the loops below use every element
        /// without a null check.
        /// </summary>
        public CaptureZoneComponent[] CaptureZoneObservers;

        public bool IsCaptured { get; private set; }
        public int CapturedTeam { get; private set; }
        public CaptureState State { get; private set; }
        public float CurrentProgress { get; private set; }

        /// <summary>
        /// Entities inside the trigger, rebuilt as a new array on each enter and exit without
        /// duplicates; destroyed objects may remain and are skipped by later checks.
        /// </summary>
        private GameObject[] capturingPlayers = new GameObject[0];
        /// <summary>
        /// Living occupants per team at index 0 and 1, refreshed by CalculateCapturingPlayers.
        /// </summary>
        private int[] teamPlayerCount = new int[2];

        private int _capturingTeam;
        /// <summary>
        /// Setting this on the master also sends ChangeCapturingTeam to the other clients, buffered
        /// so late joiners get the latest value; the RPC writes the backing field directly, so
        /// receiving it sends nothing further.
        /// </summary>
        private int capturingTeam
        {
            get
            {
                return _capturingTeam;
            }
            set
            {
                _capturingTeam = value;

                if(PhotonNetwork.isMasterClient)
                {
                    photonView.RPC("ChangeCapturingTeam", PhotonTargets.OthersBuffered, new object[] { value });
                }
            }
        }

        private float stateUpdateTimer;
        private float capturedZonePointBonusTimer;
        private int capturingPlayersCount;
        /// <summary>
        /// Local player's team, read once from Photon custom properties; -1 until known.
        /// </summary>
        private int playerTeam = -1;

        private float lastProgress;

        private void Awake()
        {
            State = CaptureState.Empty;
            capturingTeam = -1;
        }

        private void OnTriggerEnter(Collider other)
        {
            // Only objects with a SpaceEntityStatus on themselves or a parent count as occupants;
            // other colliders are ignored.
            SpaceEntityStatus eStatus = other.GetComponentInParent<SpaceEntityStatus>();
            if (eStatus == null)
                return;

            var newCapturingPlayers = new System.Collections.Generic.List<GameObject>(capturingPlayers);

            // The status object is stored, not the collider, so an entity with several colliders
            // is listed once.
            if (newCapturingPlayers.Contains(eStatus.gameObject) == false)
            {
                newCapturingPlayers.Add(eStatus.gameObject);
            }

            capturingPlayers = newCapturingPlayers.ToArray();
            capturingPlayersCount = capturingPlayers.Length;
        }

        private void OnTriggerExit(Collider other)
        {
            SpaceEntityStatus eStatus = other.GetComponentInParent<SpaceEntityStatus>();
            if (eStatus == null)
                return;

            var newCapturingPlayers = new System.Collections.Generic.List<GameObject>(capturingPlayers);

            if (newCapturingPlayers.Contains(eStatus.gameObject) == true)
            {
                newCapturingPlayers.Remove(eStatus.gameObject);
            }

            capturingPlayers = newCapturingPlayers.ToArray();
            capturingPlayersCount = capturingPlayers.Length;
        }

        private void CalculateCapturingPlayers()
        {
            teamPlayerCount[0] = 0;
            teamPlayerCount[1] = 0;

            // Runs every 0.1 s on the master; destroyed and dead occupants are left out, so a mech
            // that dies in the zone stops counting.
            for (int i = 0; i < capturingPlayersCount; i++)
            {
                if (capturingPlayers[i] == null)
                    continue;

                var targetable = capturingPlayers[i].GetComponent<Targetable>();

                var status = capturingPlayers[i].GetComponent<Status>();
                if (status.IsDead == true)
                    continue;

                // Team must be 0 or 1 here, since it indexes the two-slot array.
                teamPlayerCount[targetable.Team]++;
            }
        }

        /// <summary>
        /// Turns the head count into a state. Both teams present gives Struggling, and progress
        /// holds because Update has no case for it. Nobody present gives Empty, or Captured if the
        /// zone is held. A single team is passed to TeamCapturingProcess.
        /// </summary>
        private void CapturingPlayerCheck()
        {
            if (teamPlayerCount[0] > 0 && teamPlayerCount[1] > 0 && State != CaptureState.Struggling)
            {
                State = CaptureState.Struggling;
            }

            if (teamPlayerCount[0] == 0 && teamPlayerCount[1] == 0)
            {
                if (IsCaptured == false)
                {
                    if (State != CaptureState.Empty)
                    {
                        State = CaptureState.Empty;
                    }
                }
                else
                {
                    if (State != CaptureState.Captured)
                    {
                        State = CaptureState.Captured;
                    }
                }
            }

            if (teamPlayerCount[0] > 0 && teamPlayerCount[1] == 0)
            {
                TeamCapturingProcess(0);
            }
            else if (teamPlayerCount[0] == 0 && teamPlayerCount[1] > 0)
            {
                TeamCapturingProcess(1);
            }
        }

        /// <summary>
        /// Handles one team alone in the zone: if another team still has progress the state becomes
        /// Neutralizing and Update drains it, and at 0 this team takes over. Example: team 1 enters
        /// a zone team 0 holds at 100; 5 s of draining reach 0, Update clears the team and
        /// neutralizes, the next frame team 1 becomes the capturing team, and 5 s more capture it.
        /// </summary>
        private void TeamCapturingProcess(int team)
        {
            if (State != CaptureState.Capturing && IsCaptured == false)
            {
                State = CaptureState.Capturing;
            }

            if (capturingTeam != team)
            {
                if (CurrentProgress > 0)
                {
                    if (State != CaptureState.Neutralizing)
                    {
                        State = CaptureState.Neutralizing;
                    }
                }
                else
                {
                    capturingTeam = team;
                }
            }
            else
            {
                if (IsCaptured == true && State != CaptureState.Captured)
                {
                    State = CaptureState.Captured;
                }

                // A held zone that was partly drained refills at the same rate while its owner
                // stands alone in it.
                if (IsCaptured == true && CurrentProgress < 100)
                {
                    CurrentProgress += Time.deltaTime * 0.2f * 100.0f;
                }
            }
        }

        /// <summary>
        /// Runs on non-master clients; a change to -1 neutralizes the observers locally, as the
        /// master does in Update.
        /// </summary>
        [PunRPC]
        public void ChangeCapturingTeam(int team)
        {
            if(_capturingTeam != team && team == -1)
            {
                NeutralizeZone();
            }
            _capturingTeam = team;
        }

        /// <summary>
        /// Resets every observer not already Neutral, then clears the held state; on the master
        /// this frees a drained zone.
        /// </summary>
        public void NeutralizeZone()
        {
            for (int i = 0; i < CaptureZoneObservers.Length; i++)
            {
                if(CaptureZoneObservers[i].State != CaptureZoneComponent.CaptureState.Neutral)
                {
                    CaptureZoneObservers[i].OnNeutralized();
                }
            }

            State = CaptureState.Empty;
            IsCaptured = false;
        }

        private void Update()
        {
            // Nothing runs until the local player has a Team property, because isOpposingTeam
            // depends on it.
            if (PhotonNetwork.player.CustomProperties.ContainsKey("Team") == false)
                return;

            if (playerTeam == -1)
            {
                playerTeam = (int)PhotonNetwork.player.CustomProperties["Team"];
            }

            if (PhotonNetwork.isMasterClient)
            {
                // Head counts refresh every 0.1 s, but the state check runs every frame on the
                // latest counts.
                stateUpdateTimer += Time.deltaTime;

                if (stateUpdateTimer >= 0.1f)
                {
                    stateUpdateTimer = 0;

                    CalculateCapturingPlayers();
                }

                CapturingPlayerCheck();
            }

            // True whenever the capturing team is not the local player's, including -1 for no
            // team.
            bool isOpposingTeam = capturingTeam == playerTeam ? false : true;

            switch (State)
            {
                case CaptureState.Empty:
                case CaptureState.Neutralizing:
                    if (PhotonNetwork.isMasterClient && CurrentProgress > 0)
                    {
                        CurrentProgress -= Time.deltaTime * 0.2f * 100.0f;

                        if (CurrentProgress < 0)
                        {
                            CurrentProgress = 0;
                        }
                    }

                    // Once a drained zone reaches 0 with a team still set, the team is cleared
                    // (broadcast through the setter) and the observers are neutralized.
                    if(PhotonNetwork.isMasterClient && Mathf.Approximately(CurrentProgress, 0) && capturingTeam != -1)
                    {
                        capturingTeam = -1;
                        NeutralizeZone();
                    }
                    break;
                case CaptureState.Capturing:
                    if (PhotonNetwork.isMasterClient)
                    {
                        // deltaTime × 0.2 × 100 is 20 points per second, so 0 to 100 takes 5 s.
                        CurrentProgress += Time.deltaTime * 0.2f * 100.0f;

                        // Clamping lets the exact comparison below hit 100 even when a frame
                        // overshoots.
                        if (CurrentProgress > 100.0f)
                        {
                            CurrentProgress = 100.0f;
                        }

                        if (CurrentProgress == 100.0f && IsCaptured == false)
                        {
                            IsCaptured = true;
                            State = CaptureState.Captured;
                            CapturedTeam = capturingTeam;
                            AddCaptureRecord();
                        }
                    }
                    break;
                // Runs on every client from the synced state: observers not yet Captured are told
                // so, and each frame 1.2 points per second are taken from the other team; team 0
                // holding drains team 1, and any other value drains team 0.
                case CaptureState.Captured:
                    for (int i = 0; i < CaptureZoneObservers.Length; i++)
                    {
                        if (CaptureZoneObservers[i].State != CaptureZoneComponent.CaptureState.Captured)
                        {
                            CaptureZoneObservers[i].OnCaptured(isOpposingTeam);
                        }
                    }
                    TeamBattleScoreControl.Instance.AddScore(capturingTeam == 0 ? 1 : 0, -1.2f * Time.deltaTime);
                    break;
            }

            // Observers get integer progress only when the float changed since the last frame, so
            // a frozen zone sends nothing.
            if(!Mathf.Approximately(lastProgress, CurrentProgress))
            {
                for (int i = 0; i < CaptureZoneObservers.Length; i++)
                {
                    CaptureZoneObservers[i].OnCapturing(isOpposingTeam, (int)CurrentProgress);
                }
            }

            lastProgress = CurrentProgress;
        }

        private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            // The write order, State then CurrentProgress, must match the read order below.
            if (PhotonNetwork.isMasterClient && stream.isWriting)
            {
                stream.SendNext(State);
                stream.SendNext(CurrentProgress);
            }
            else
            {
                State = (CaptureState)stream.ReceiveNext();
                CurrentProgress = (float)stream.ReceiveNext();
            }
        }

        public enum CaptureState
        {
            Empty,
            Capturing,
            Neutralizing,
            Struggling,
            Captured
        }

        public struct RPCs
        {
            public const string ChangeCapturingTeam = "ChangeCapturingTeam";
        }

        /// <summary>
        /// Called on the master when progress reaches 100. Each living occupant of CapturedTeam
        /// gets a capture record by pilot id, and if it is the local main player a zone-specific
        /// notification is added. Names other than A to E add no notification.
        /// </summary>
        private void AddCaptureRecord()
        {
            for (int i = 0; i < capturingPlayersCount; i++)
            {
                if (capturingPlayers[i] == null)
                    continue;

                var targetable = capturingPlayers[i].GetComponent<Targetable>();

                var status = capturingPlayers[i].GetComponent<Status>();
                if (status.IsDead == true)
                    continue;

                if (targetable.Team == CapturedTeam)
                {
                    var mechInfo = capturingPlayers[i].GetComponent<MechInfo>();
                    PlayerRecordControl.Instance.AddCapture(mechInfo.PilotId);

                    if (mechInfo.IsMainPlayer)
                    {
                        if (CaptureZoneName == "A")
                        {
                            BattleNotificationControl.Instance.AddNotification(BattleNotificationControl.NotifyType.ZoneACaptured);
                        }
                        else if (CaptureZoneName == "B")
                        {
                            BattleNotificationControl.Instance.AddNotification(BattleNotificationControl.NotifyType.ZoneBCaptured);
                        }
                        else if (CaptureZoneName == "C")
                        {
                            BattleNotificationControl.Instance.AddNotification(BattleNotificationControl.NotifyType.ZoneCCaptured);
                        }
                        else if (CaptureZoneName == "D")
                        {
                            BattleNotificationControl.Instance.AddNotification(BattleNotificationControl.NotifyType.ZoneDCaptured);
                        }
                        else if (CaptureZoneName == "E")
                        {
                            BattleNotificationControl.Instance.AddNotification(BattleNotificationControl.NotifyType.ZoneECaptured);
                        }
                    }
                }
            }
        }
    }
}
