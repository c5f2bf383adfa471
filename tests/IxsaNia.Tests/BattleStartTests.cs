/*
 * Drives the game from the lobby into the team battle scene with a scripted server: handlers
 * answer the Matchmaking and GetNpcList requests, and pushed messages stand in for the server's
 * match notices. EnterBattle presses the battle button and runs one frame so the search is under
 * way. It then pushes a MatchFoundMessage and runs frames until the battle scene is active. The
 * wait helpers run further frames up to a cap, and an assert fails if the condition is not met in
 * time. Bot ids built by Bots, such as "npc10" for team 1's first bot, are the keys the tests use
 * to look bots up. Most tests end by asserting Host.Errors is empty, so any logged error fails
 * them.
 */
using System.Collections.Generic;
using System.Linq;
using BehaviorDesigner.Runtime;
using DraraVan;
using GameSparks.Core;
using IxsaNia;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Matchmaking to the battle scene, battle start, bots, through the example's scenes.
/// The helpers (EnterBattle, Bots, Me, Player...) are public for the battle's other tests.
/// </summary>
public class BattleStartTests
{
    /// <summary>The account's player (example/Data/account.json).</summary>
    public const string PlayerId = "5f2b8c1e9a7d4e0012ab34cd";

    /// <summary>
    /// The tests expect this id back in the GetNpcList request the battle sends after a match.
    /// </summary>
    public const string MatchId = "match-1";

    /// <summary>
    /// From the lobby to the battle scene as the player goes: the battle button, the server's
    /// match with these participants (the player alone if none), the bots' list the server answers
    /// (none if null), then frames until Exobot_Team_Battle is loaded.
    /// </summary>
    public static void EnterBattle(GSData npcList = null, params object[] participants)
    {
        Assert.True(Game.StartToLobby());
        // An empty answer is enough here: the match itself arrives later as a pushed message, not
        // as this request's reply.
        GameSparksServer.Handle("Matchmaking", request => new GSData());
        // A null npcList falls back to Bots(0), a list with no entries, so the battle holds the
        // players only.
        GameSparksServer.Handle("GetNpcList", request => npcList ?? Bots(0));
        EventSystem.Click(BattleButton());
        // One frame lets the click send Matchmaking and enter the Searching state before the match
        // message is pushed.
        Host.RunFrame();
        // With no participants given, this account plays alone as peer 1, which seats it on team
        // 0.
        GameSparksServer.Push(MatchFound(participants.Length == 0 ? new[] { Me(1) } : participants));
        // RunUntil gives up after 600 frames and returns false, so a stalled scene load fails the
        // assert here rather than later.
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == BattleScene.Name, 600));
    }

    /// <summary>Frames until the preparation countdown has ended and the game has started.</summary>
    public static void UntilGameStarted()
    {
        // The cap is large because the preparation countdown has to run out first; the game is
        // still not started after 3 seconds, as a later test checks.
        Assert.True(Host.RunUntil(() => MatchmakingControl.Instance.IsGameStarted, 1800));
    }

    /// <summary>Frames until that many bots are in the field, built and run by their behavior trees.</summary>
    public static void UntilBotsRun(int count)
    {
        var bots = AIControlCenter.Instance.GeneratedAIEntities;
        // A count alone is not enough: every bot must also carry an enabled BehaviorTree, which is
        // the sign these tests take for a running bot.
        Assert.True(Host.RunUntil(() => bots.Count == count && bots.Values.All(b => b.GetComponent<BehaviorTree>() != null && b.GetComponent<BehaviorTree>().enabled), 1800));
    }

    /// <summary>The player's mech (the object PhotonNetwork.Instantiate built for this player).</summary>
    public static GameObject Player()
    {
        // The as cast gives null while this player has no mech, as before the countdown ends,
        // which a test relies on.
        return PhotonNetwork.player.TagObject as GameObject;
    }

    /// <summary>The lobby's battle button.</summary>
    public static GameObject BattleButton()
    {
        // The button is found through the LobbyManager's field named battleButton, not by
        // searching the scene.
        return SceneKit.Get<Button>(UIController.Instance.LobbyManager, "battleButton").gameObject;
    }

    /// <summary>The server's MatchFoundMessage for MatchId with these participants (Me, Participant).</summary>
    public static GSData MatchFound(params object[] participants)
    {
        // Built as JSON and parsed, so the GSData has the same shape as a server message; "@class"
        // names the message type and each participant gives id, displayName and peerId.
        return GameSparksServer.Parse(JsonConvert.SerializeObject(new Dictionary<string, object>
        {
            { "@class", ".MatchFoundMessage" }, { "matchId", MatchId }, { "participants", participants }
        }));
    }

    /// <summary>
    /// Only the peer id varies; the order of peer ids among participants decides the team seats.
    /// </summary>
    public static object Me(int peerId)
    {
        return Participant(PlayerId, "Raven", peerId);
    }

    public static object Participant(string id, string name, int peerId)
    {
        // The anonymous object's member names become the JSON keys the match message expects.
        return new { id, displayName = name, peerId };
    }

    /// <summary>The answer to GetNpcList: perTeam bots for each team, each with a Mantis (a rifle) and a Scorpion (a machine gun).</summary>
    public static GSData Bots(int perTeam)
    {
        var bots = new List<object>();
        // Team 0 is filled first, then team 1; Bots(5) gives ten entries in all.
        for (int team = 0; team < 2; team++)
        {
            for (int i = 0; i < perTeam; i++)
            {
                // Ids and names join team and index: team 1, index 0 gives "npc10" and "Bot 10",
                // the name a kill message is expected to show.
                bots.Add(new { id = "npc" + team + i, name = "Bot " + team + i, team, mechs = new[] { Mech(2, 10101), Mech(3, 10201) } });
            }
        }
        // The list sits under scriptData.npcList, the path the answer is read from.
        return GameSparksServer.Parse(JsonConvert.SerializeObject(new { scriptData = new { npcList = bots } }));
    }

    static object Mech(int vehicle, int weapon)
    {
        // The part's settings become a JSON string placing it at grid (1,1) of side 1; it is then
        // embedded in the attachment's JsonData.
        var part = JsonConvert.SerializeObject(new { Level = 1, EquippedSide = 1, EquippedGrid = new { X = 1, Y = 1 } });
        // JsonData fields hold JSON text, not objects, so each is serialized on its own before the
        // outer list is serialized again.
        return new { DataId = vehicle, JsonData = JsonConvert.SerializeObject(new { Level = 1 }), attachments = new[] { new { DataId = weapon, JsonData = part } } };
    }

    [Fact]
    public void BattleButtonFindsAMatchAndTheBattleLoadsWithTheTeamAndSpawnPoint()
    {
        Assert.True(Game.StartToLobby());
        GameSparksServer.Handle("Matchmaking", request => new GSData());
        GameSparksServer.Handle("GetNpcList", request => Bots(0));
        EventSystem.Click(BattleButton());
        Host.RunFrame();
        // One frame after the click the search has begun and the request has gone out.
        Assert.Equal(MatchmakingStatus.Searching, MatchmakingControl.Instance.MatchStatus);
        Assert.Contains("Matchmaking", GameSparksServer.SentKeys());

        // Seats follow the peers' order: the other player (peer 1) takes team 0, this player team 1.
        GameSparksServer.Push(MatchFound(Me(2), Participant("other", "Other", 1)));
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == BattleScene.Name, 600));

        var properties = PhotonNetwork.player.CustomProperties;
        // Team 1 and spawn index 0: this player holds the first seat of the second team.
        Assert.Equal(1, properties["Team"]);
        Assert.Equal(0, properties["SpawnPointIndex"]);
        Assert.Equal(PlayerId, properties["GameSparksPlayerId"]);
        Assert.Equal(MatchmakingStatus.Matched, MatchmakingControl.Instance.MatchStatus);
        Assert.Equal(new[] { "other" }, MatchmakingControl.Instance.Team[0].Select(p => p.PilotId));
        Assert.Equal(new[] { PlayerId }, MatchmakingControl.Instance.Team[1].Select(p => p.PilotId));
        // The last GetNpcList request must name the match just found.
        Assert.Equal(MatchId, GameSparksServer.Sent.Last(r => r.GetString("eventKey") == "GetNpcList").GetString("matchId"));
        // The preloader pooled each weapon's effects and sounds on the way.
        Assert.True(PathologicalGames.PoolManager.Pools["FX"].prefabPools.ContainsKey("JerichoMissile"));
        Assert.NotNull(DarkTonic.MasterAudio.MasterAudio.GetGroupInfo("1x1Rifle_Hit"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void CancelAndMatchNotFoundEndTheSearchAndALateMatchIsIgnored()
    {
        Assert.True(Game.StartToLobby());
        EventSystem.Click(BattleButton());
        Host.RunFrame();
        // The cancel button is taken from MatchmakingUIControl's cancelSearchMatchButton field.
        EventSystem.Click(SceneKit.Get<Button>(MatchmakingUIControl.Instance, "cancelSearchMatchButton").gameObject);
        Host.RunFrame();
        Assert.Equal(MatchmakingStatus.Idle, MatchmakingControl.Instance.MatchStatus);
        Assert.Contains("CancelRankedMatch", GameSparksServer.SentKeys());

        // A match found after cancelling must change nothing: the scene stays the hangar and no
        // room is joined.
        GameSparksServer.Push(MatchFound(Me(1)));
        Host.RunSeconds(1f);
        Assert.Equal("Exobot_Hangar", SceneManager.GetActiveScene().name);
        Assert.Null(PhotonNetwork.room);

        EventSystem.Click(BattleButton());
        Host.RunFrame();
        // MatchNotFound alone ends the search; it also sends CancelRankedMatch, so the count rises
        // to two.
        GameSparksServer.Push(GameSparksServer.Data(new Dictionary<string, object> { { "@class", ".MatchNotFoundMessage" } }));
        Host.RunFrame();
        Assert.Equal(MatchmakingStatus.Idle, MatchmakingControl.Instance.MatchStatus);
        Assert.Equal(2, GameSparksServer.SentKeys().Count(k => k == "CancelRankedMatch"));

        // A search gives up after 300 seconds, as a press of the cancel button.
        EventSystem.Click(BattleButton());
        // Still searching at 299 seconds but idle by 301, so the 300-second limit lies between the
        // two checks.
        Host.RunSeconds(299f, 0.5f);
        Assert.Equal(MatchmakingStatus.Searching, MatchmakingControl.Instance.MatchStatus);
        Host.RunSeconds(2f, 0.5f);
        Assert.Equal(MatchmakingStatus.Idle, MatchmakingControl.Instance.MatchStatus);
        // The timeout sends a third CancelRankedMatch, just as a press of the cancel button does.
        Assert.Equal(3, GameSparksServer.SentKeys().Count(k => k == "CancelRankedMatch"));
    }

    [Fact]
    public void ChosenMechStandsBuiltWithItsPartsAndGunsWhenTheCountdownEnds()
    {
        EnterBattle();
        var panel = SceneKit.Get<GameObject>(MechSelectionControl.Instance, "panelRoot");
        Assert.True(Host.RunUntil(() => panel.activeInHierarchy, 600));
        // Button index 1 is the Mantis, the second mech in this account's list.
        EventSystem.Click(SceneKit.Get<Button[]>(MechSelectionControl.Instance, "mechSelectButtons")[1].gameObject);
        UntilGameStarted();

        var player = Player();
        var info = player.GetComponent<MechInfo>();
        var mantis = MatchmakingControl.Instance.PlayerMechs[PlayerId][1];
        Assert.True(player.GetComponent<MechNetworkSetup>().Isinitialized);
        Assert.Equal("Mantis", mantis.Vehicle.Name);
        Assert.Same(mantis.Vehicle.SetupModel.GetComponent<VehicleDefinition>(), info.Definition);
        // Alone on team 0, the player spawns at spawn point 0 of team 0; x is compared to 3
        // decimal places.
        Assert.Equal(MechSpawnControl.Instance.GetSpawnPoint(0, 0).position.x, player.transform.position.x, 3);

        var parts = mantis.EquippedAttachments.Values.SelectMany(list => list).ToList();
        // The Mantis carries five attachments in all, across every side.
        Assert.Equal(5, parts.Count);
        Assert.All(parts, part => Assert.True(part.Prefab.transform.IsChildOf(mantis.Vehicle.SetupModel.transform)));
        // One status for each part plus one for the vehicle itself, all at full hit points.
        Assert.Equal(parts.Count + 1, info.MechStatus.Length);
        Assert.All(info.MechStatus, s => Assert.True(s.MaxHitPoint > 0 && s.HitPoint.Value == s.MaxHitPoint));

        var guns = player.GetComponentsInChildren<Firearm>();
        Assert.Equal(new[] { "2x1FragLauncher", "2x1Missile", "2x1Shotgun" }, guns.Select(g => g.Name).OrderBy(n => n));
        Assert.All(guns, gun => Assert.Same(player.transform, gun.Owner));
        // One weapon button for each of the three guns.
        Assert.Equal(3, WeaponTypeGenerator.Instance.WeaponButtonHandlers.Count);
        Assert.False(player.GetComponentInChildren<ExobotGunControl>().IsDisarmed());
        Assert.Contains(player.GetComponent<Targetable>(), ExobotBattleControl.Instance.TeamCtrl.TeamMechs[0]);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void TheCountdownsEndStartsTheGameWithTheFirstMechIfNoneWasChosen()
    {
        EnterBattle();
        var canvas = GameObject.FindWithTag(BattleScene.MainUITag).transform.Find("Canvas");
        var joystick = GameObject.FindWithTag(BattleScene.JoystickUITag).transform.Find("Canvas/Ultimate Joystick Movement/Joystick").gameObject;
        var preparation = canvas.Find("MechPreparation").GetChild(0).gameObject;
        var gameTime = canvas.Find("Game Countdown").GetComponent<TextCountdownControl>();
        Host.RunSeconds(3f);
        Assert.False(MatchmakingControl.Instance.IsGameStarted);
        Assert.True(preparation.activeSelf);
        Assert.False(joystick.activeSelf);
        // Before the start the game clock shows its full ten minutes and the team score is 1000.
        Assert.Equal("10:00", gameTime.CountdownText.text);
        Assert.Equal("1000", TeamBattleScoreControl.Instance.Team0ScoreText.text);
        Assert.Null(Player());

        UntilGameStarted();
        Host.RunSeconds(2f);
        Assert.True(PhotonNetwork.room.CustomProperties.ContainsKey("BattleStartTime"));
        Assert.False(preparation.activeSelf);
        Assert.True(joystick.activeSelf);
        // About 2 seconds after the start the clock has left 600; the range leaves slack for frame
        // timing.
        Assert.InRange(gameTime.CurrentTime, 596f, 599f);
        // With no choice made, the mech at index 0, the Rhino, is used.
        Assert.Equal("Rhino", Player().GetComponent<MechInfo>().Data.Mechs[0].Vehicle.Name);
        Assert.Equal(0, Player().GetComponent<MechInfo>().Data.PilotData.OperatingVehicleIndex);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void BotsFillTheTeamsAndAKilledBotComesBackAfterItsDelay()
    {
        EnterBattle(Bots(5));
        UntilGameStarted();
        // Ten bots are listed but nine run: the player takes one of team 0's five seats, leaving
        // one team-0 bot without a place.
        UntilBotsRun(9);

        Assert.Equal(new[] { 5, 5 }, ExobotBattleControl.Instance.TeamCtrl.TeamMechs.Select(t => t.Length));
        foreach (var pilot in AIControlCenter.Instance.AIPilots.Values)
        {
            var bot = AIControlCenter.Instance.GeneratedAIEntities[pilot.PilotId];
            Assert.True(bot.GetComponent<NavMeshAgent>().enabled);
            // Each bot's tree holds its team in the shared variable Team.
            Assert.Equal(pilot.TeamSetup.Team, ((SharedInt)bot.GetComponent<BehaviorTree>().GetVariable("Team")).Value);
            Assert.Equal(MechSpawnControl.Instance.GetSpawnPoint(pilot.TeamSetup.Team, pilot.TeamSetup.SpawnPointIndex).position.x, bot.transform.position.x, 3);
        }

        // npc10 is the first enemy bot, on team 1.
        var killed = AIControlCenter.Instance.GeneratedAIEntities["npc10"];
        var status = killed.GetComponent<SpaceEntityStatus>();
        var killedPilot = killed.GetComponent<MechInfo>().Data.PilotData;
        int first = killedPilot.OperatingVehicleIndex;
        // 100000 damage is far above any hit points, so the hull dies at once.
        Player().GetComponent<CombatDamageHandler>().ApplyDamage(killed.transform.position, killed, 100000, status.Index);
        Host.RunFrame();
        Assert.True(status.IsDead);
        // At 8.9 seconds the dead bot is still the same object; the entry is replaced within the
        // next 200 frames.
        Host.RunSeconds(8.9f);
        Assert.Same(killed, AIControlCenter.Instance.GeneratedAIEntities["npc10"]);

        Assert.True(Host.RunUntil(() => AIControlCenter.Instance.GeneratedAIEntities["npc10"] != killed, 200));
        var back = AIControlCenter.Instance.GeneratedAIEntities["npc10"];
        Assert.True(Host.RunUntil(() => back.GetComponent<MechNetworkSetup>().Isinitialized, 300));
        // It comes back in its other mech: the one it lost is destroyed.
        Assert.True(MatchmakingControl.Instance.PlayerMechs["npc10"][first].IsDestroyed);
        // With two mechs a bot, the replacement uses the other index: 0 becomes 1 and 1 becomes 0.
        Assert.Equal(1 - first, killedPilot.OperatingVehicleIndex);
        Assert.Contains(back.GetComponent<Targetable>(), ExobotBattleControl.Instance.TeamCtrl.TeamMechs[1]);
        // The dead mech's Targetable has left the team list, and the new one has joined it.
        Assert.DoesNotContain(status.GetComponent<Targetable>(), ExobotBattleControl.Instance.TeamCtrl.TeamMechs[1]);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void BotsTakeOnlyTheSpawnPointsThatPlayersLeaveFree()
    {
        // Two players, so eight bots run: each team has one human and four bots.
        EnterBattle(Bots(5), Participant("other", "Other", 1), Me(2));
        UntilGameStarted();
        UntilBotsRun(8);

        Assert.Equal(new[] { 5, 5 }, MatchmakingControl.Instance.Team.Select(t => t.Length));
        foreach (var team in MatchmakingControl.Instance.Team)
        {
            // Players and bots share the spawn points 0 to 4 with none repeated.
            Assert.Equal(Enumerable.Range(0, 5), team.Select(p => p.TeamSetup.SpawnPointIndex).OrderBy(i => i));
            // The human sits first in each team and every later seat is a bot.
            Assert.False(team[0].IsAI);
            Assert.All(team.Skip(1), p => Assert.True(p.IsAI));
        }
    }

    [Fact]
    public void WithoutTheBotsListTheBattleStartsWithThePlayersOnly()
    {
        // A failed GetNpcList answer still marks the NPC data as fetched, so the battle starts
        // without bots.
        EnterBattle(GameSparksServer.Error("no bots"));
        UntilGameStarted();
        Host.RunSeconds(3f);

        Assert.True(MatchmakingControl.Instance.IsFetchedNPCData);
        Assert.Empty(AIControlCenter.Instance.GeneratedAIEntities);
        Assert.Equal(new[] { 1, 0 }, ExobotBattleControl.Instance.TeamCtrl.TeamMechs.Select(t => t.Length));
        // The failure is logged, so Host.Errors is checked for that message instead of being
        // empty.
        Assert.Contains(Host.Errors, e => e.StartsWith("Get NPC list failed"));
    }

    [Fact]
    public void AnAttackedBotTurnsOnItsStrongestAttackerAndForgetsAfterFiveSeconds()
    {
        EnterBattle(Bots(5));
        UntilGameStarted();
        UntilBotsRun(9);
        // The player's teammate, so that only the two enemy bots hit it.
        var bot = AIControlCenter.Instance.GeneratedAIEntities["npc00"];
        var first = AIControlCenter.Instance.GeneratedAIEntities["npc10"];
        var second = AIControlCenter.Instance.GeneratedAIEntities["npc11"];
        var index = bot.GetComponent<SpaceEntityStatus>().Index;
        var tree = bot.GetComponent<BehaviorTree>();
        var candidate = (SharedTransform)tree.GetVariable("CandidateTarget");

        first.GetComponent<CombatDamageHandler>().ApplyDamage(bot.transform.position, bot, 100, index);
        Assert.Same(first.transform, candidate.Value);
        Assert.Same(first.transform, bot.GetComponentInChildren<ExobotAimControl>(true).Target);
        // A single hit sets Provoked to 0.5.
        Assert.Equal(0.5f, ((SharedFloat)tree.GetVariable("Provoked")).Value, 3);

        // Another attacker takes over only past 20% more damage than the first.
        second.GetComponent<CombatDamageHandler>().ApplyDamage(bot.transform.position, bot, 120, index);
        Assert.Same(first.transform, candidate.Value);
        second.GetComponent<CombatDamageHandler>().ApplyDamage(bot.transform.position, bot, 1, index);
        Assert.Same(second.transform, candidate.Value);

        // The attacker is kept at 4.9 seconds and forgotten by 5.2, so the memory lasts about five
        // seconds from the last hit.
        Host.RunSeconds(4.9f);
        Assert.Same(second.transform, candidate.Value);
        Host.RunSeconds(0.3f);
        Assert.Null(candidate.Value);
    }

    [Fact]
    public void BotsAreRunAndOwnedByTheClientThatBecomesMaster()
    {
        EnterBattle(Bots(5));
        UntilGameStarted();
        UntilBotsRun(9);
        var bots = AIControlCenter.Instance.GeneratedAIEntities.Values.ToList();
        // Off, as on a client that is not the master client.
        foreach (var bot in bots) bot.GetComponent<BehaviorTree>().enabled = false;

        // Making this client the master client should, within one frame, turn every bot's tree and
        // NavMeshAgent back on and move ownership of each bot's PhotonView to this player.
        PhotonNetwork.SetMasterClient(PhotonNetwork.player);
        Host.RunFrame();
        Assert.All(bots, bot => Assert.True(bot.GetComponent<BehaviorTree>().enabled && bot.GetComponent<NavMeshAgent>().enabled));
        Assert.All(bots, bot => Assert.Equal(PhotonNetwork.player.ID, bot.GetComponent<PhotonView>().ownerId));
        Assert.Empty(Host.Errors);
    }
}
