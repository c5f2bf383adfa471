using System;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Api.Messages;
using GameSparks.Api.Responses;
using GameSparks.Core;
using Mech.Data;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace DraraVan
{
    /// <summary>
    /// Finds a match through GameSparks, joins the match's Photon room and keeps the match roster
    /// the battle reads: every pilot, their names and mechs, the two teams and the bots' pool. It
    /// lives across scenes, from the hangar to the battle and back.
    /// </summary>
    public class MatchmakingControl : Photon.PunBehaviour
    {
        public static MatchmakingControl Instance;

        private const int TeamCount = 2;
        private const int MaxPlayers = 10;

        /// <summary>
        /// Sent with the match request so the server queues players of one region together.
        /// </summary>
        [SerializeField]
        private string region = "asia";

        /// <summary>
        /// Loaded once the room is joined; its BattlePreloader fetches the bots and then loads the
        /// battle itself.
        /// </summary>
        [SerializeField]
        private string battlePreloaderScene = "Exobot_Battle_Preloader";

        /// <summary>
        /// Raised with the new status on every change, never for a repeat of the same status.
        /// </summary>
        public event Action<MatchmakingStatus> OnStateChanged;

        public MatchmakingStatus MatchStatus { get; private set; }

        /// <summary>
        /// Set when the preparation countdown ends; cleared for a new match and on leaving the room.
        /// </summary>
        public bool IsGameStarted { get; set; }

        public bool IsFetchedNPCData { get; private set; }

        public string CurrentMatchId { get; private set; }

        /// <summary>
        /// The roster, keyed by pilot id: the GameSparks player id for players, the NPC id for bots.
        /// </summary>
        public Dictionary<string, Pilot> Pilots = new Dictionary<string, Pilot>();
        public Dictionary<string, PlayerMech[]> PlayerMechs = new Dictionary<string, PlayerMech[]>();
        public Dictionary<string, string> PlayerNames = new Dictionary<string, string>();

        /// <summary>
        /// The pilots of each team (0 and 1) in the order they took their seats; a field so that
        /// TeamControl.AddToTeam can grow it by ref.
        /// </summary>
        public Pilot[][] Team = NewTeams();

        /// <summary>
        /// The bots the server offered for each team, in the order they fill the free spawn points.
        /// </summary>
        public NPC[][] AIPool = NewAIPool();

        private readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto
        };

        private int localTeam;
        private int localSpawnPointIndex;
        private bool isJoiningRoom;
        private bool isListening;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);

                MatchFoundMessage.Listener += OnMatchFound;
                MatchNotFoundMessage.Listener += OnMatchNotFound;
                isListening = true;
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            if (isListening)
            {
                MatchFoundMessage.Listener -= OnMatchFound;
                MatchNotFoundMessage.Listener -= OnMatchNotFound;
                isListening = false;
            }
        }

        #region Request
        /// <summary>
        /// Joins the server's queue; only from Idle, so a second press does not queue twice.
        /// </summary>
        public void RequestMatch()
        {
            if (MatchStatus != MatchmakingStatus.Idle)
            {
                return;
            }

            SetStatus(MatchmakingStatus.Searching);
            GameSparksManager.Instance.MatchRequest(region);
        }

        /// <summary>
        /// Leaves the server's queue and, once matched, the Photon connection too, so the hangar is
        /// usable again. Does nothing while Idle.
        /// </summary>
        public void CancelMatchRequest()
        {
            if (MatchStatus == MatchmakingStatus.Idle)
            {
                return;
            }

            bool wasMatched = MatchStatus == MatchmakingStatus.Matched;
            isJoiningRoom = false;
            SetStatus(MatchmakingStatus.Idle);

            GameSparksManager.Instance.CancelRankedMatch();

            if (wasMatched)
            {
                PhotonNetwork.Disconnect();
            }
        }
        #endregion

        #region Server Messages
        /// <summary>
        /// A match found after the search was cancelled is ignored. Otherwise the roster is built
        /// from the participants and the match's Photon room is joined.
        /// </summary>
        private void OnMatchFound(MatchFoundMessage message)
        {
            if (MatchStatus != MatchmakingStatus.Searching)
            {
                return;
            }

            ResetMatchData();
            CurrentMatchId = message.MatchId;
            SeatParticipants(message);

            SetStatus(MatchmakingStatus.Matched);

            // Matched players can no longer back out, so the search counter and cancel button stop.
            if (IxsaNia.MatchmakingUIControl.Instance != null)
            {
                IxsaNia.MatchmakingUIControl.Instance.DisableCancelSearchMatchButton();
            }

            isJoiningRoom = true;
            PhotonNetwork.ConnectUsingSettings(Application.version);
        }

        /// <summary>
        /// The server gave up; this ends the search as the cancel button would, lobby buttons
        /// included.
        /// </summary>
        private void OnMatchNotFound(MatchNotFoundMessage message)
        {
            if (MatchStatus != MatchmakingStatus.Searching)
            {
                return;
            }

            if (IxsaNia.MatchmakingUIControl.Instance != null)
            {
                IxsaNia.MatchmakingUIControl.Instance.CancelSearchMatch();
            }
            else
            {
                CancelMatchRequest();
            }
        }

        /// <summary>
        /// Seats follow the participants ordered by peer id: seat 0 is team 0 spawn point 0, seat 1
        /// team 1 spawn point 0, seat 2 team 0 spawn point 1, and so on. Every client orders the
        /// same list, so all agree on the teams. The local player uses its own battle mechs; the
        /// others' mechs come with their participant data.
        /// </summary>
        private void SeatParticipants(MatchFoundMessage message)
        {
            string localId = GameMain.Instance.Player.UserId;
            bool isLocalSeated = false;
            int seat = 0;

            if (message.Participants != null)
            {
                var participants = message.Participants.OrderBy(p => p.PeerId.HasValue ? p.PeerId.Value : int.MaxValue).ToList();
                foreach (var participant in participants)
                {
                    if (string.IsNullOrEmpty(participant.Id) || Pilots.ContainsKey(participant.Id))
                    {
                        continue;
                    }

                    if (participant.Id == localId)
                    {
                        isLocalSeated = SeatLocalPlayer(seat);
                    }
                    else
                    {
                        SeatPlayer(participant.Id, participant.DisplayName, ReadParticipantMechs(participant.Id, participant.ParticipantData), seat);
                    }
                    seat++;
                }
            }

            // A participant list without this player still seats it, after the others.
            if (!isLocalSeated)
            {
                SeatLocalPlayer(seat);
            }
        }

        private bool SeatLocalPlayer(int seat)
        {
            Player player = GameMain.Instance.Player;
            PlayerMech[] mechs = player.GetBattleMechs();

            // The hangar's mechs go into battle, so destruction left by an earlier match is cleared.
            for (int i = 0; i < mechs.Length; i++)
            {
                mechs[i].IsDestroyed = false;
            }

            if (!SeatPlayer(player.UserId, player.PlayerName, mechs, seat))
            {
                return false;
            }

            localTeam = seat % TeamCount;
            localSpawnPointIndex = seat / TeamCount;
            return true;
        }

        /// <summary>
        /// Seats past the room's size are dropped.
        /// </summary>
        private bool SeatPlayer(string pilotId, string playerName, PlayerMech[] mechs, int seat)
        {
            if (seat >= MaxPlayers)
            {
                Debug.LogWarning("No seat left for player " + pilotId);
                return false;
            }

            PlayerNames[pilotId] = playerName;
            PlayerMechs[pilotId] = mechs;

            Pilot pilot = new Pilot
            {
                PilotId = pilotId,
                IsAI = false
            };
            Pilots[pilotId] = pilot;

            TeamControl.AddToTeam(ref Team, pilot, seat % TeamCount, seat / TeamCount);
            return true;
        }

        /// <summary>
        /// The participant data holds "mechs" as the server sends a player's profile; a player
        /// without it gets an empty list, so roster lookups still find the id.
        /// </summary>
        private PlayerMech[] ReadParticipantMechs(string pilotId, GSData participantData)
        {
            if (participantData == null || participantData.GetGSDataList("mechs") == null)
            {
                Debug.LogWarning("No mech data for player " + pilotId);
                return new PlayerMech[0];
            }

            return GSDataUtil.ConvertPlayerMechData(participantData, jsonSettings);
        }
        #endregion

        #region NPC
        /// <summary>
        /// The answer to GetNpcList. Each entry of "npcList" is one bot, put in its "team"'s pool
        /// in list order. On an error the pools stay empty and the battle runs without bots; either
        /// way IsFetchedNPCData is set so the preloader goes on.
        /// </summary>
        public void AddAIData(LogEventResponse response)
        {
            AIPool = NewAIPool();

            if (response.HasErrors)
            {
                Debug.LogError("Get NPC list failed: " + response.Errors.JSON);
                IsFetchedNPCData = true;
                return;
            }

            List<GSData> npcList = response.ScriptData != null ? response.ScriptData.GetGSDataList("npcList") : null;
            if (npcList != null)
            {
                var pools = new List<NPC>[TeamCount];
                for (int i = 0; i < TeamCount; i++)
                {
                    pools[i] = new List<NPC>();
                }

                for (int i = 0; i < npcList.Count; i++)
                {
                    GSData npcData = npcList[i];
                    // Bots without a team alternate between the two.
                    int? team = npcData.GetInt("team");
                    int teamIndex = team.HasValue ? team.Value : i % TeamCount;
                    if (teamIndex < 0 || teamIndex >= TeamCount)
                    {
                        Debug.LogWarning("NPC with invalid team: " + npcData.JSON);
                        continue;
                    }

                    NPC npc = new NPC
                    {
                        Id = npcData.GetString("id"),
                        Name = npcData.GetString("name"),
                        Mechs = npcData.GetGSDataList("mechs") != null ? GSDataUtil.ConvertPlayerMechData(npcData, jsonSettings) : new PlayerMech[0]
                    };
                    pools[teamIndex].Add(npc);
                }

                for (int i = 0; i < TeamCount; i++)
                {
                    AIPool[i] = pools[i].ToArray();
                }
            }

            IsFetchedNPCData = true;
        }
        #endregion

        #region Battle Queries
        /// <summary>
        /// Mechs not yet destroyed across every pilot of the team; pilots no longer in the roster
        /// count none.
        /// </summary>
        public int GetAliveMechCount(int team)
        {
            int[] counts = GetAvailablePlayerCount(team);
            int total = 0;
            for (int i = 0; i < counts.Length; i++)
            {
                total += counts[i];
            }
            return total;
        }

        /// <summary>
        /// For each pilot of the team, in seat order, how many of its mechs are not destroyed.
        /// </summary>
        public int[] GetAvailablePlayerCount(int team)
        {
            if (Team == null || team < 0 || team >= Team.Length || Team[team] == null)
            {
                return new int[0];
            }

            Pilot[] pilots = Team[team];
            int[] counts = new int[pilots.Length];
            for (int i = 0; i < pilots.Length; i++)
            {
                PlayerMech[] mechs;
                if (pilots[i] == null || !PlayerMechs.TryGetValue(pilots[i].PilotId, out mechs) || mechs == null)
                {
                    continue;
                }

                for (int j = 0; j < mechs.Length; j++)
                {
                    if (!mechs[j].IsDestroyed)
                    {
                        counts[i]++;
                    }
                }
            }
            return counts;
        }
        #endregion

        #region Photon Callbacks
        public override void OnConnectedToMaster()
        {
            if (!isJoiningRoom)
            {
                return;
            }

            // The match id names the room, so every player of the match meets in the same one.
            PhotonNetwork.JoinOrCreateRoom(CurrentMatchId, new RoomOptions { MaxPlayers = MaxPlayers }, TypedLobby.Default);
        }

        /// <summary>
        /// Publishes this player's seat and id, which the battle waits for, then moves on to the
        /// battle preloader.
        /// </summary>
        public override void OnJoinedRoom()
        {
            if (!isJoiningRoom)
            {
                return;
            }

            isJoiningRoom = false;

            Hashtable properties = new Hashtable();
            properties.Add(Constants.NetPropertyKey.Team, localTeam);
            properties.Add(Constants.NetPropertyKey.SpawnPointIndex, localSpawnPointIndex);
            properties.Add(Constants.NetPropertyKey.GameSparksPlayerId, GameMain.Instance.Player.UserId);
            PhotonNetwork.player.SetCustomProperties(properties);

            SceneManager.LoadScene(battlePreloaderScene);
        }

        public override void OnLeftRoom()
        {
            EndMatch();
        }

        public override void OnDisconnectedFromPhoton()
        {
            EndMatch();
        }
        #endregion

        /// <summary>
        /// Leaving the room ends the match for this client. The roster is kept, since the end
        /// screen may still read it; a new match clears it.
        /// </summary>
        private void EndMatch()
        {
            isJoiningRoom = false;
            IsGameStarted = false;
            SetStatus(MatchmakingStatus.Idle);
        }

        private void ResetMatchData()
        {
            CurrentMatchId = null;
            IsGameStarted = false;
            IsFetchedNPCData = false;
            Pilots.Clear();
            PlayerMechs.Clear();
            PlayerNames.Clear();
            Team = NewTeams();
            AIPool = NewAIPool();
        }

        private void SetStatus(MatchmakingStatus status)
        {
            if (MatchStatus == status)
            {
                return;
            }

            MatchStatus = status;

            if (OnStateChanged != null)
            {
                OnStateChanged(status);
            }
        }

        private static Pilot[][] NewTeams()
        {
            return new Pilot[][] { new Pilot[0], new Pilot[0] };
        }

        private static NPC[][] NewAIPool()
        {
            return new NPC[][] { new NPC[0], new NPC[0] };
        }
    }
}
