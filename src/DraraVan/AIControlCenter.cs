/*
 * Fills a Photon match with NPC pilots and removes them when a player takes their slot. The master
 * calls GenerateAI(), which sends a buffered GenerateAI RPC for each empty spawn point of each
 * team. Every client then waits for all players' Team and SpawnPointIndex properties, skips slots
 * a player holds, and registers the NPC's name, mechs and Pilot in MatchmakingControl and the team
 * container. Only the master instantiates the "Exobot" scene object, and control of live bots
 * moves to whichever client becomes master.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using ExitGames.Client.Photon;
using Mech.Data;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace DraraVan
{
	public class AIControlCenter : Photon.PunBehaviour
	{
		public static AIControlCenter Instance;

		public struct RPCs
		{
			public const string GenerateAI = "GenerateAI";
			public const string SpawnRemainAIEntiy = "SpawnRemainAIEntiy";
		}

		public bool IsAllNPCsGenerated { get; private set; }
		/// <summary>
		/// Keyed by pilot id; this class reads, destroys and removes entries but never adds them.
		/// </summary>
		public Dictionary<string, GameObject> GeneratedAIEntities = new Dictionary<string, GameObject>();
		public Dictionary<string, Pilot> AIPilots = new Dictionary<string, Pilot>();

		void Awake()
		{
			Instance = this;
		}

		void OnDestroy()
		{
			Instance = null;
		}

		#region Generate AI
		[PunRPC]
		public void GenerateAI(int team, int poolIndex, int spawnPoint)
		{
			// A pool index past the team's NPC list is dropped, so the team gets fewer bots than
			// empty slots.
			if (poolIndex >= MatchmakingControl.Instance.AIPool[team].Length)
			{
				return;
			}
			StartCoroutine(GenerateAIJob(team, poolIndex, spawnPoint));
		}

		IEnumerator GenerateAIJob(int team, int poolIndex, int spawnPoint)
		{
			if (PhotonNetwork.room == null)
			{
				yield break;
			}

			// Polled every frame; IsReplacedByPlayer casts both properties, so it must not run
			// until every player has set them.
			while (!IsPlayerTeamDataReady())
			{
				yield return null;
			}

			// Make sure player is not replace this team and spawnPoint
			if (IsReplacedByPlayer(team, spawnPoint))
			{
				yield break;
			}

			Debug.LogFormat("get npc data, team: {0}, poolIndex: {1}", team, poolIndex);

			NPC npc = MatchmakingControl.Instance.AIPool[team][poolIndex];
			if (npc == null)
			{
				Debug.Log("NPC is null");
				yield break;
			}

			string pilotId = npc.Id;
			// Stops a second registration of the same NPC; without it the Add calls below would
			// throw on the duplicate key.
			if (MatchmakingControl.Instance.PlayerMechs.ContainsKey(pilotId))
			{
				Debug.Log("AI already generated.");
				yield break;
			}

			MatchmakingControl.Instance.PlayerNames.Add(pilotId, npc.Name);
			MatchmakingControl.Instance.PlayerMechs.Add(pilotId, npc.Mechs);

			Pilot pilot = new Pilot
			{
				PilotId = pilotId,
				IsAI = true
			};
			MatchmakingControl.Instance.Pilots.Add(pilotId, pilot);
			AIPilots.Add(pilotId, pilot);

			// Add To Team Container
			TeamSetup setup = TeamControl.
				AddToTeam(ref MatchmakingControl.Instance.Team, pilot, team, spawnPoint);

            if (PhotonNetwork.isMasterClient)
            {
                // Spawn Entity
                Random.InitState(System.DateTime.Now.Millisecond);
                // Random is reseeded from the clock's millisecond just above; int Range excludes
                // mechCount, so 3 mechs give index 0, 1 or 2.
                int mechCount = MatchmakingControl.Instance.PlayerMechs[pilotId].Length;
                SpawnAIEntity(pilotId, Random.Range(0, mechCount), setup);
            }
		}

		bool IsPlayerTeamDataReady()
		{
			// Indexes playerList by position up to the room's player count; any player missing
			// either property fails the whole check.
			for (int i = 0; i < PhotonNetwork.room.PlayerCount; i++)
			{
				if (!PhotonNetwork.playerList[i].CustomProperties.
					ContainsKey("Team") ||
					!PhotonNetwork.playerList[i].CustomProperties.
					ContainsKey("SpawnPointIndex"))
				{
					return false;
				}
			}
			return true;
		}

		bool IsReplacedByPlayer(int team, int spawnPoint)
		{
			for (int i = 0; i < PhotonNetwork.room.PlayerCount; i++)
			{
				PhotonPlayer player = PhotonNetwork.playerList[i];
				int t = (int)player.CustomProperties["Team"];
				int s = (int)player.CustomProperties["SpawnPointIndex"];
				if (team == t && spawnPoint == s)
				{
					return true;
				}
			}
			return false;
		}

		void SpawnAIEntity(string pilotId, int entityIndex, TeamSetup teamSetup)
		{
			object[] data = new object[]
			{
				entityIndex,
				teamSetup.Team,
				teamSetup.SpawnPointIndex,
				pilotId,
				true
			};

			Transform spawnPoint = MechSpawnControl.Instance.GetSpawnPoint(teamSetup.Team, teamSetup.SpawnPointIndex);
			if (PhotonNetwork.isMasterClient)
			{
				// A scene object belongs to the room rather than to this client; it is created in
				// group 0.
				PhotonNetwork.InstantiateSceneObject(
				"Exobot",
				spawnPoint.position,
				spawnPoint.rotation,
				0,
				data);
			}
			else
			{
				photonView.RPC("SpawnRemainAIEntiy", PhotonTargets.MasterClient, pilotId);
			}
		}

		[PunRPC]
		public void SpawnRemainAIEntiy(string pilotId)
		{
			if (!MatchmakingControl.Instance.PlayerMechs.ContainsKey(pilotId))
			{
				return;
			}
			PlayerMech[] mechs = MatchmakingControl.Instance.PlayerMechs[pilotId];
			int entityIndex = 0;
			// Picks the first mech not destroyed; e.g. [destroyed, alive, alive] gives 1, and if
			// all are destroyed the index stays 0.
			for (int i = 0; i < mechs.Length; i++)
			{
				if (!mechs[i].IsDestroyed)
				{
					entityIndex = i;
					break;
				}
			}

			// Float Range includes both ends, so the respawn waits 9 to 12 seconds.
			StartCoroutine(DelaySpawnEntity(pilotId, entityIndex,
				UnityEngine.Random.Range(9f, 12f)));
		}

		IEnumerator DelaySpawnEntity(string pilotId, int entityIndex, float delay)
		{
			yield return new WaitForSeconds(delay);
			Pilot pilot = this.AIPilots[pilotId];
			SpawnAIEntity(pilotId, entityIndex, pilot.TeamSetup);
		}
		#endregion

		public void ForceRemoveAIEntity(int team, int spawnIndex)
		{
			StartCoroutine(RemoveAIEntityJob(team, spawnIndex));
		}

		IEnumerator RemoveAIEntityJob(int team, int spawnIndex)
		{
			bool isClean = false;

			// With no bots recorded the job ends at once and, unlike a failed search, does not
			// retry.
			if (GeneratedAIEntities.Count == 0)
			{
				yield break;
			}
			// Stops at the first bot on the given team and spawn point; only the master destroys
			// the network object, while every client drops its local records of that pilot.
			foreach (Pilot ai in this.AIPilots.Values)
			{
				if (!GeneratedAIEntities.ContainsKey(ai.PilotId))
				{
					continue;
				}

				if (ai.TeamSetup.Team == team &&
					ai.TeamSetup.SpawnPointIndex == spawnIndex)
				{
					if (PhotonNetwork.isMasterClient)
					{
						PhotonNetwork.Destroy(GeneratedAIEntities[ai.PilotId]);
					}
					GeneratedAIEntities.Remove(ai.PilotId);
					isClean = true;
					if (MatchmakingControl.Instance.PlayerMechs.ContainsKey(ai.PilotId))
					{
						MatchmakingControl.Instance.PlayerMechs.Remove(ai.PilotId);
					}
					ExobotBattleControl.Instance.TeamCtrl.RemoveMech(ai.TeamSetup.Team, ai.PilotId);
					PlayerRecordControl.Instance.RemovePilotData(ai.PilotId);
					break;
				}
			}

			// A miss retries once a second, each time as a new coroutine, while the room has no
			// BattleStartTime or under 10 seconds of network time have passed since it; e.g. start
			// 100.0, now 104.5 retries, now 110.2 stops.
			if (!isClean)
			{
				if (!PhotonNetwork.room.CustomProperties.
					ContainsKey("BattleStartTime") ||
					PhotonNetwork.time -
					(double)(PhotonNetwork.room.CustomProperties["BattleStartTime"])
					< 10)
				{
					yield return new WaitForSeconds(1f);

					StartCoroutine(RemoveAIEntityJob(team, spawnIndex));
				}
			}
		}

		#region Network Callback
		public override void OnMasterClientSwitched(PhotonPlayer newMasterClient)
		{
			// Bots run only on the master, so this client turns them on if it is the new master
			// and off otherwise.
			EnableAI(newMasterClient.ID == PhotonNetwork.player.ID);
		}
		#endregion

		/// <summary>Enable/Disable AI</summary>
		void EnableAI(bool enable)
		{
			foreach (GameObject AI in this.GeneratedAIEntities.Values)
			{
				if (AI == null)
				{
					continue;
				}

				var behaviourTree = AI.GetComponent<BehaviorDesigner.Runtime.BehaviorTree>();

				if (behaviourTree != null)
				{
					// Changes happen only when the tree's state differs; a dead bot gets only its
					// tree toggled, skipping the agent, extra control and ownership steps.
					if (behaviourTree.enabled != enable)
					{
						behaviourTree.enabled = enable;
						if (AI.GetComponent<SpaceEntityStatus>().IsDead)
						{
							continue;
						}

						AI.GetComponent<NavMeshAgent>().enabled = enable;
						AI.GetComponent<ExtraAIControl>().enabled = enable;
						
						// Re-Own
						var photonView = AI.GetComponent<PhotonView>();
						// Live bots are handed to the new master; the animator stream queue is
						// reset first. A bot is a scene object with no owner until handed over, so
						// its owner's id is read, not its owner.
						if (photonView.isMine && photonView.ownerId != PhotonNetwork.masterClient.ID)
						{
							AI.GetComponent<PhotonAnimatorView>().ResetStreamQueue();
							photonView.TransferOwnership(PhotonNetwork.masterClient);
						}
					}
				}
			}

		}

		public void GenerateAI()
		{
			// Bots are made only when fewer than 10 players are in the room; each team's loop then
			// fills spawn points up to index 4, whatever AICount is.
			int AICount = 10 - PhotonNetwork.room.PlayerCount;
			if (AICount > 0)
			{
				StartCoroutine(GenerateTeamAI(MatchmakingControl.Instance.Team[0], 0));
				StartCoroutine(GenerateTeamAI(MatchmakingControl.Instance.Team[1], 1));
			}
		}
		IEnumerator GenerateTeamAI(Pilot[] pilots, int team)
		{
			// Starts at the team's current pilot count: with 3 pilots, spawn points 3 and 4 get
			// pool indices 0 and 1.
			for (int spawnPoint = pilots.Length, poolIndex = 0; spawnPoint < 5; spawnPoint++, poolIndex++)
			{
				photonView.RPC(RPCs.GenerateAI, PhotonTargets.AllBuffered, team, poolIndex, spawnPoint);
				// Int Range excludes the upper bound, so each wait is 1, 2 or 3 seconds.
				yield return new WaitForSeconds(UnityEngine.Random.Range(1, 4));
			}

			// Both team coroutines run at once; the flag and room property are set when team 1's
			// loop ends, whether or not team 0's has.
			if (team == 1)
			{
				IsAllNPCsGenerated = true;
				Room room = PhotonNetwork.room;
				Hashtable props = new Hashtable();
				props.Add("IsGeneratedAllNPCs", 1);
				room.SetCustomProperties(props);
			}
		}
	}
}
