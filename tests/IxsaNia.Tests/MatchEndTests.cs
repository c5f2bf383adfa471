using System.Collections.Generic;
using System.Linq;
using DraraVan;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static BattleStartTests;

/// <summary>
/// Capture zones, team score and game over, records, "MatchSumUp" and the end screen,
/// battle messages and emotes, master client and ping, in the battle scene the example builds.
/// </summary>
public class MatchEndTests
{
    static Transform Canvas()
    {
        return GameObject.FindWithTag(BattleScene.MainUITag).transform.Find("Canvas");
    }

    static CaptureZoneHUD Zone(string name)
    {
        return Canvas().Find("Capture Zones/" + name).GetComponent<CaptureZoneHUD>();
    }

    /// <summary>Puts a mech in the middle of the named capture zone.</summary>
    static void StandIn(GameObject mech, string zone)
    {
        mech.transform.position = BattleScene.CaptureZones.First(z => z.Name == zone).Position + Vector3.up;
    }

    /// <summary>The battle with the server answering "MatchSumUp", until the game has started and the player's mech is built.</summary>
    static void StartBattle(GSData npcList = null)
    {
        EnterBattle(npcList);
        GameSparksServer.Handle("MatchSumUp", request => new GSData());
        Assert.True(Until(() => MatchmakingControl.Instance.IsGameStarted && Player() != null && Player().GetComponent<MechNetworkSetup>().Isinitialized, 30f));
    }

    /// <summary>Frames of a tenth of a second (the physics' steps too) for that long: the zones, scores and timers need no finer ones.</summary>
    static void Run(float seconds)
    {
        Time.fixedDeltaTime = 0.1f;
        Host.RunSeconds(seconds, 0.1f);
        Time.fixedDeltaTime = 0.02f;
    }

    /// <summary>Frames of a tenth of a second until the condition holds, for at most that long.</summary>
    static bool Until(System.Func<bool> condition, float seconds)
    {
        Time.fixedDeltaTime = 0.1f;
        bool done = Host.RunUntil(condition, (int)(seconds * 10), 0.1f);
        Time.fixedDeltaTime = 0.02f;
        return done;
    }

    /// <summary>Frames of a second (the physics' steps too) until the condition holds, for the long stretches of a match.</summary>
    static bool RunCoarseUntil(System.Func<bool> condition, float seconds)
    {
        Time.fixedDeltaTime = 1f;
        bool done = Host.RunUntil(condition, (int)seconds, 1f);
        Time.fixedDeltaTime = 0.02f;
        return done;
    }

    static GameObject Bot(string pilotId)
    {
        return AIControlCenter.Instance.GeneratedAIEntities[pilotId];
    }

    /// <summary>The attacker's hit that destroys the target's body (as a shot's report does).</summary>
    static void Kill(GameObject attacker, GameObject target)
    {
        var status = target.GetComponent<SpaceEntityStatus>();
        attacker.GetComponent<CombatDamageHandler>().ApplyDamage(target.transform.position, target, 100000, status.Index);
        Host.RunFrame();
        Assert.True(status.IsDead);
    }

    static List<GSData> SumUps()
    {
        return GameSparksServer.Sent.Where(r => r.GetString("eventKey") == "MatchSumUp").ToList();
    }

    static object Room(string key)
    {
        return PhotonNetwork.room.CustomProperties.ContainsKey(key) ? PhotonNetwork.room.CustomProperties[key] : null;
    }

    [Fact]
    public void HeldZonesDrainTheOpponentsScoreAndItsEndWinsTheMatchForThePlayersTeam()
    {
        StartBattle();
        var player = Player();
        var end = BattleEndUIControl.Instance;
        var score = TeamBattleScoreControl.Instance;

        StandIn(player, "B");
        Run(2.5f);
        Assert.Equal(CaptureZoneComponent.CaptureState.Neutral, Zone("B").State);
        Assert.InRange(SceneKit.Get<Image>(Zone("B"), "progressIcon").fillAmount, 0.4f, 0.6f);
        Run(3f);
        Assert.Equal(CaptureZoneComponent.CaptureState.Captured, Zone("B").State);
        Assert.Equal(1f, SceneKit.Get<Image>(Zone("B"), "progressIcon").fillAmount);
        Assert.Equal(BattleScene.PlayerTeamColor, SceneKit.Get<Text>(Zone("B"), "zoneName").color);
        Assert.Equal("Zone B Captured", SceneKit.Get<Text>(BattleNotificationControl.Instance, "notificationText").text);
        Assert.Equal(1, Room(PlayerId + "::Captures"));

        // One held zone takes 1.2 points a second from the other team.
        float before = float.Parse(score.Team1ScoreText.text);
        Run(10f);
        Assert.InRange(before - float.Parse(score.Team1ScoreText.text), 11.9f, 12.1f);
        Assert.Equal("1000", score.Team0ScoreText.text);

        StandIn(player, "A");
        Run(5.5f);
        StandIn(player, "C");
        Run(5.5f);
        Assert.All(BattleScene.CaptureZones, z => Assert.Equal(CaptureZoneComponent.CaptureState.Captured, Zone(z.Name).State));
        Assert.True(RunCoarseUntil(() => score.IsGameOver, 300f));
        Host.RunFrame();
        Assert.Equal("0", score.Team1ScoreText.text);
        Assert.NotEqual(GameState.End, BattleMain.Instance.CurrentGameState);

        // Three seconds to "GameOver", three more for the server to record the result.
        Run(3.1f);
        Assert.Equal(GameState.End, BattleMain.Instance.CurrentGameState);
        var sumUp = SumUps().Last();
        Assert.Equal(2, sumUp.GetInt("stage"));
        Assert.Equal(0, sumUp.GetInt("team1_hp"));
        Assert.Equal(1000, sumUp.GetInt("team0_hp"));
        Run(3f);
        Assert.Equal("YOUR TEAM WON BY ZONE CONTROL", SceneKit.Get<Text>(end, "endConditionText").text);
        Assert.True(end.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Show Victory"));
        Assert.True(SceneKit.Get<GameObject>(end, "background").activeSelf);
        Assert.All(SceneKit.Get<GameObject[]>(end, "mainUI"), ui => Assert.False(ui.activeSelf));
        Host.RunFrame();
        Assert.Null(PhotonNetwork.room);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void MatchSumUpCarriesTheKillsStreakDamageAndCapturesAndTheEndScreenLeavesThroughTheResultToTheLobby()
    {
        StartBattle(Bots(1));
        UntilBotsRun(2);
        var player = Player();
        // The player and its teammate take a zone together: each is credited.
        StandIn(player, "B");
        StandIn(Bot("npc00"), "B");
        Run(5.5f);

        // The only opponent, twice (it comes back in its other mech): the enemy team is eliminated.
        var first = Bot("npc10");
        Kill(player, first);
        Assert.True(Until(() => Bot("npc10") != first && Bot("npc10").GetComponent<MechNetworkSetup>().Isinitialized, 15f));
        Run(0.3f);
        Assert.Equal(1, Room(PlayerId + "::Kills"));
        Assert.Equal(1, Room(PlayerId + "::KillsStreak"));
        Kill(player, Bot("npc10"));
        Assert.True(Host.RunUntil(() => SumUps().Any(r => r.GetInt("stage") == 2), 60));

        var sumUp = SumUps().Last();
        Assert.Equal(MatchId, sumUp.GetString("matchId"));
        Assert.Equal(2, sumUp.GetInt("stage"));
        Assert.Equal(0, sumUp.GetInt("team1_mechs"));
        Assert.Equal(4, sumUp.GetInt("team0_mechs"));
        var detail = JObject.Parse(sumUp.GetString("matchDetail"));
        var mine = detail[PlayerId];
        Assert.Equal(2, (int)mine["kill"]);
        Assert.Equal(2, (int)mine["kill_streak"]);
        // The two blows, and what the player's guns hit on their own.
        Assert.InRange((int)mine["damage"], 200000, int.MaxValue);
        Assert.Equal(Room(PlayerId + "::DamageDealt"), (int)mine["damage"]);
        Assert.Equal(1, (int)mine["capture"]);
        Assert.Equal(1, (int)detail["npc00"]["capture"]);
        Assert.Equal(0, (int)detail["npc10"]["kill"]);

        var end = BattleEndUIControl.Instance;
        Run(3.1f);
        Assert.Equal("ENEMY TEAM WAS ELIMINATED", SceneKit.Get<Text>(end, "endConditionText").text);
        Assert.True(end.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Show Victory"));
        Host.RunFrame();
        Assert.Null(PhotonNetwork.room);
        // The "Show Victory" clip brings the leave button up.
        var leave = SceneKit.Get<GameObject>(end, "leaveBattleButton");
        leave.SetActive(true);
        EventSystem.Click(leave);
        Assert.True(SceneKit.Get<GameObject>(end, "loadingScene").activeSelf);
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == BattleScene.CombatResultName, 10));
        // From the result scene, through the login, back to the hangar's lobby.
        Assert.True(Host.RunUntil(Game.LobbyShown, 3000));
        Assert.Empty(Host.Errors);
    }

    static Transform Feed()
    {
        return SceneKit.Get<Transform>(BroadcastMessageControl.Instance, "messageRoot");
    }

    [Fact]
    public void AnEmoteAndAKillReachTheMessageFeedWhichClearsAfterFourQuietSeconds()
    {
        StartBattle(Bots(1));
        UntilBotsRun(2);
        var panel = Canvas().Find("Emote Panel");
        // Sent through the player's mech's network view.
        Assert.Same(Player().GetComponent<PhotonView>(), SceneKit.Get<PhotonView>(panel.GetComponent<EmotePanelControl>(), "photonView"));
        var gg = panel.Find("Team Emotes/emote_gg");
        EventSystem.Click(gg.gameObject);
        Host.RunFrame();
        var emote = Feed().GetChild(0).GetComponent<BroadcastEmotionMessage>();
        Assert.Contains(">RAVEN<", SceneKit.Get<Text>(emote, "playerName").text);
        Assert.Same(gg.GetComponent<Image>().sprite, SceneKit.Get<Image>(emote, "emotionImage").sprite);

        // The team channel reaches the sender's own team.
        EventSystem.Click(panel.Find("Team").gameObject);
        EventSystem.Click(panel.Find("Team Emotes/emote_hello").gameObject);
        Assert.Equal(2, Feed().childCount);

        Kill(Player(), Bot("npc10"));
        var kill = Feed().GetChild(2).GetComponent<BroadcastKillMessage>();
        Assert.Equal("RAVEN", SceneKit.Get<Text>(kill, "playerLeftText").text);
        Assert.Equal("Bot 10", SceneKit.Get<Text>(kill, "playerRightText").text);
        Run(3.8f);
        Assert.Equal("Enemy Destroyed", SceneKit.Get<Text>(BattleNotificationControl.Instance, "notificationText").text);
        Assert.Equal(3, Feed().childCount);
        Run(0.3f);
        Assert.Equal(0, Feed().childCount);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void APlayerWithEveryMechLostWhileTeammatesStandLeavesEarlyForTheLogin()
    {
        StartBattle(Bots(1));
        UntilBotsRun(2);
        var end = BattleEndUIControl.Instance;
        var first = Player();
        Kill(Bot("npc10"), first);
        var selection = MechSelectionControl.Instance;
        Assert.True(Until(() => SceneKit.Get<GameObject>(selection, "panelRoot").activeInHierarchy, 10f));
        EventSystem.Click(SceneKit.Get<Button[]>(selection, "mechSelectButtons")[1].gameObject);
        Assert.True(Until(() => Player() != first && Player().GetComponent<MechNetworkSetup>().Isinitialized, 10f));
        Assert.False(SceneKit.Get<GameObject>(end, "leaveBattleButton").activeSelf);

        Kill(Bot("npc10"), Player());
        Assert.Equal(GameState.End, BattleMain.Instance.CurrentGameState);
        Assert.Equal(1, SumUps().Last().GetInt("stage"));
        Assert.True(SceneKit.Get<Text>(end, "defeatEarlyLeaveText").gameObject.activeSelf);
        Assert.False(end.GetComponent<Animator>().enabled);
        Assert.NotNull(PhotonNetwork.room);

        EventSystem.Click(SceneKit.Get<GameObject>(end, "leaveBattleButton"));
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "Exobot_Login", 10));
        Assert.Null(PhotonNetwork.room);
        // Signed in already, the login scene takes the player back to the hangar.
        Assert.True(Host.RunUntil(Game.LobbyShown, 3000));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ThePingAndFPSReachThePlayersPropertiesAndTheMasterSendsTheResultEveryMinute()
    {
        EnterBattle();
        GameSparksServer.Handle("MatchSumUp", request => new GSData());
        var properties = PhotonNetwork.player.CustomProperties;
        Assert.False(properties.ContainsKey("Ping"));
        Host.RunSeconds(2.1f);
        Assert.Equal(30, properties["Ping"]);
        Assert.InRange((int)properties["FPS"], 58, 60);
        Assert.Equal("30", Canvas().Find("Ping").GetComponent<DisplayPing>().PingText.text);
        // The benchmark scores each player (the frame rate and the ping, 50 points each at best);
        // the master, the best one, keeps its place.
        Host.RunSeconds(2f);
        Assert.Equal(100, properties["BenchmarkScore"]);
        Assert.Same(PhotonNetwork.player, PhotonNetwork.masterClient);

        // A minute after the battle opened, the master reports the match so far.
        Assert.Empty(SumUps());
        Assert.True(RunCoarseUntil(() => SumUps().Count > 0, 60f));
        Assert.Equal(1, SumUps()[0].GetInt("stage"));
        Assert.Equal(1000, SumUps()[0].GetInt("team1_hp"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void AContestedZoneStandsStillAHeldOneIsDrainedBeforeItTurnsAndTheTimersEndGivesTheLeadTheMatch()
    {
        StartBattle(Bots(1));
        UntilBotsRun(2);
        // The player looks on from afar (its guns fire at whatever they find); its teammate and the
        // enemy take the zone.
        Player().transform.position = new Vector3(-900f, 1f, -900f);
        var mate = Bot("npc00");
        var enemy = Bot("npc10");
        var away = new Vector3(900f, 1f, 900f);
        var trigger = GameObject.Find("Capture Zone B").GetComponent<CaptureZoneTrigger>();
        var zone = Zone("B");
        var progress = SceneKit.Get<Image>(zone, "progressIcon");
        var score = TeamBattleScoreControl.Instance;

        StandIn(mate, "B");
        StandIn(enemy, "B");
        Run(3f);
        Assert.Equal(CaptureZoneTrigger.CaptureState.Struggling, trigger.State);
        Assert.Equal(0f, progress.fillAmount);

        mate.transform.position = away;
        Run(5.5f);
        Assert.Equal(CaptureZoneComponent.CaptureState.Captured, zone.State);
        Assert.Equal(BattleScene.OpponentTeamColor, SceneKit.Get<Text>(zone, "zoneName").color);
        Assert.Equal(1, Room("npc10::Captures"));
        Run(5f);
        // Contested a moment, the zone is held again once its owner stands there alone.
        StandIn(mate, "B");
        Run(0.5f);
        Assert.Equal(CaptureZoneTrigger.CaptureState.Struggling, trigger.State);
        mate.transform.position = away;
        Run(0.5f);
        Assert.Equal(CaptureZoneTrigger.CaptureState.Captured, trigger.State);

        // The teammate takes the zone back: first its progress drains, then it turns neutral.
        enemy.transform.position = -away;
        StandIn(mate, "B");
        Run(2.5f);
        Assert.Equal(CaptureZoneTrigger.CaptureState.Neutralizing, trigger.State);
        Assert.Equal(CaptureZoneComponent.CaptureState.Captured, zone.State);
        Assert.InRange(progress.fillAmount, 0.4f, 0.6f);
        Run(2.6f);
        Assert.Equal(CaptureZoneComponent.CaptureState.Neutral, zone.State);
        Assert.Equal(Color.white, SceneKit.Get<Text>(zone, "zoneName").color);
        mate.transform.position = away;
        Host.RunFrame();
        Assert.InRange(float.Parse(score.Team0ScoreText.text), 992f, 995f);
        Assert.Equal("1000", score.Team1ScoreText.text);

        // At the match timer's end the team ahead wins, whatever the margin.
        Assert.True(RunCoarseUntil(() => score.IsGameOver, 600f));
        Run(3.1f);
        var end = BattleEndUIControl.Instance;
        Assert.Equal("ENEMY WON BY ZONE CONTROL", SceneKit.Get<Text>(end, "endConditionText").text);
        Assert.True(end.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Show Defeat"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ATipShowsItsPagesAfterTheSpawnAndPausesTheGameUntilClosed()
    {
        EnterBattle();
        // The tip's pages are art the scene holds: here two pages for how to play, none for the goal.
        var tip = BattleTip.Instance;
        SceneKit.Set(tip, "tips", new Dictionary<BattleTip.TipDefine, IxsaNia.GameTipPack[]>
        {
            { BattleTip.TipDefine.HowToPlay, new[] { new IxsaNia.GameTipPack { Tip = "Drive" }, new IxsaNia.GameTipPack { Tip = "Fire" } } }
        });
        var root = SceneKit.Get<GameObject>(tip, "tipRoot");
        Assert.True(Until(() => root.activeSelf, 20f));
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("Drive", SceneKit.Get<Text>(tip, "displayTargetText").text);
        Assert.False(SceneKit.Get<GameObject>(tip, "closeButton").activeSelf);

        EventSystem.Click(SceneKit.Get<GameObject>(tip, "nextTip"));
        Assert.Equal("Fire", SceneKit.Get<Text>(tip, "displayTargetText").text);
        EventSystem.Click(SceneKit.Get<GameObject>(tip, "closeButton"));
        Assert.False(root.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(tip.IsWatchedTip(BattleTip.TipDefine.HowToPlay));

        // The goal's tip, with no pages, shows nothing and stays unseen.
        Run(16f);
        Assert.False(root.activeSelf);
        Assert.False(tip.IsWatchedTip(BattleTip.TipDefine.BattleGoal));
        Assert.Empty(Host.Errors);
    }
}
