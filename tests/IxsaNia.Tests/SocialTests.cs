/*
 * Exercises the lobby's social screens: leaderboard, another player's profile, league table, news,
 * own profile with renaming, and settings. Each test registers GameSparksServer answers, clicks
 * fields found by name and checks texts, the current screen, sent requests and Host.Errors. Board
 * is the leaderboard answer shared by three tests, and the local Click waits half a second after
 * each click so a request and its answer settle before the next assertion. Most tests start
 * through Game.StartToLobby; the league table test restarts through ShopRewardsTests.StartToLobby
 * to edit the league, and the settings test starts from the hangar.
 */
using System.Linq;
using GameSparks.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>Leaderboard and another player's profile, league table, news, own profile and rename, settings.</summary>
public class SocialTests
{
    /// <summary>
    /// Two rows; the second has rank 2, equal to myRank, so it is the player's own row, and
    /// district 4 is shown on the board.
    /// </summary>
    const string Board = @"{""scriptData"": {""data"": [
        {""userId"": ""u1"", ""userName"": ""Nova"", ""rank"": 1, ""rankPoints"": 1900},
        {""userId"": ""5f2b8c1e9a7d4e0012ab34cd"", ""userName"": ""Raven"", ""rank"": 2, ""rankPoints"": 1250}],
        ""district"": 4, ""myRank"": 2}}";

    static void Click(Component owner, string buttonField)
    {
        EventSystem.Click(Field(owner, buttonField));
        // Half a second after each click covers the request and answer a screen sends, unlike the
        // shop tests' Click, which leaves the waiting to the caller.
        Host.RunSeconds(0.5f);
    }

    static string TextOf(Component owner, string field)
    {
        return SceneKit.Get<Text>(owner, field).text;
    }

    static GameObject Field(Component owner, string field)
    {
        // A field may hold a GameObject or a Component; a value that is neither fails the cast,
        // and a null one fails with a null reference.
        var value = SceneKit.Get<Object>(owner, field);
        return value as GameObject ?? ((Component)value).gameObject;
    }

    static LeaderboardView OpenLeaderboard(string answer)
    {
        // Registered before the click, since opening the board sends GetLeaderBoard at once.
        GameSparksServer.Handle("GetLeaderBoard", request => GameSparksServer.Parse(answer));
        Click(UIController.Instance.TopBarController, "leaderboardButton");
        return UIController.Instance.LeaderboardView;
    }

    [Fact]
    public void LeaderboardRowOpensThatPlayersProfile()
    {
        Assert.True(Game.StartToLobby());
        GameSparksServer.Handle("GetPlayerProfile", request => GameSparksServer.Parse(@"{""scriptData"": {
            ""name"": ""Nova"", ""userKey"": 100007, ""level"": 9, ""wins"": 80, ""league"": 6,
            ""mechs"": [{""DataId"": 2, ""JsonData"": ""{\""PlayerPartId\"":7001,\""Level\"":3}"",
                ""attachments"": [{""DataId"": 10101, ""JsonData"": ""{\""PlayerPartId\"":7101,\""Level\"":1,\""EquippedSide\"":1,\""EquippedGrid\"":{\""X\"":0,\""Y\"":1}}""}]}]}}"));

        var board = OpenLeaderboard(Board);
        var rows = board.GetComponentsInChildren<LeaderboardItem>();
        Assert.Equal(new[] { "Nova 1900", "Raven 1250" }, rows.Select(r => TextOf(r, "nameText") + " " + TextOf(r, "rankPointText")));
        // Another player's row hides the self frame; the own row hides its info button, so only
        // others' profiles open from the board.
        Assert.False(Field(rows[0], "selfFrame").activeSelf);
        Assert.False(Field(rows[1], "infoBtn").activeSelf);
        Assert.Equal("4", TextOf(board, "districtText"));

        Click(rows[0], "infoBtn");
        // The profile request carries the clicked row's userId.
        Assert.Equal("u1", GameSparksServer.Sent.Last().GetString("userId"));
        var profile = UIController.Instance.PlayerProfileView;
        // The profile becomes the current screen, and its back button at the end returns to the
        // board.
        Assert.Same(profile.gameObject, UIController.Instance.GetCurrentScreenObj());
        // League 6 is shown as SILVER 5.
        Assert.Equal(new[] { "Nova", "9", "80", "SILVER 5" }, new[] { "nameText", "levelText", "winAmountText", "leagueNameText" }.Select(f => TextOf(profile, f)));
        // Another player's profile offers no rename button.
        Assert.False(Field(profile, "changeNameBtn").activeSelf);
        // Its power: the Mantis's armor (1400) and the Auto Rifle's (200).
        var tag = Assert.Single(profile.GetComponentsInChildren<PlayerProfileVehicleTag>());
        Assert.Equal("Mantis 3 POWER 1600", TextOf(tag, "nameText") + " " + TextOf(tag, "levelText") + " " + TextOf(tag, "powerText"));

        Click(profile, "backBtn");
        Assert.Same(board.gameObject, UIController.Instance.GetCurrentScreenObj());

        // With four mechs the preview pans: each drag moves the camera along the row.
        var mech = @"{""DataId"": 1, ""JsonData"": ""{\""PlayerPartId\"":7001,\""Level\"":1}"", ""attachments"": []}";
        // Four copies of one mech are enough to make the preview pan.
        GameSparksServer.Handle("GetPlayerProfile", request => GameSparksServer.Parse(@"{""scriptData"": {""name"": ""Nova"", ""level"": 9, ""league"": 6,
            ""mechs"": [" + string.Join(",", Enumerable.Repeat(mech, 4)) + "]}}"));
        Click(rows[0], "infoBtn");
        var camera = SceneKit.Get<Transform>(profile, "cameraTransform");
        // Each drag goes 120 units to the right at the same height.
        EventSystem.Drag(profile.gameObject, new Vector2(300f, 300f), new Vector2(420f, 300f));
        Host.RunSeconds(1f);
        float x = camera.position.x;
        EventSystem.Drag(profile.gameObject, new Vector2(300f, 300f), new Vector2(420f, 300f));
        Host.RunSeconds(1f);
        // After the second drag the camera's x has to fall more than 5 below its value after the
        // first, so each drag keeps moving it along the row.
        Assert.True(camera.position.x < x - 5f);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void LeagueTableShowsEachTiersPointsFromTheLeaderboard()
    {
        Assert.True(Game.StartToLobby());
        var board = OpenLeaderboard(Board);
        // The 750 matches the own row's 1250 points short of 2000, the lower bound shown for
        // BRONZE 3 in the league-up test.
        Assert.Equal(new[] { "BRONZE 4", "750", "BRONZE 3", "30" },
            new[] { "currentLeagueName", "nextLeagueRemain", "nextLeagueName", "rewardAmountText" }.Select(f => TextOf(board, f)));

        Click(board, "leagueStructBtn");
        var table = UIController.Instance.LeagueStructureView;
        Assert.True(table.gameObject.activeInHierarchy);
        var tiers = SceneKit.Get<LeagueStructureItem[]>(table, "items");
        Assert.Equal(new[] { "0+", "5000+", "10000+", "15000+" }, tiers.Select(t => TextOf(t, "rankPoint")));
        // Only the first of the four tiers is marked current for the player's own league.
        Assert.Equal(new[] { true, false, false, false }, tiers.Select(t => Field(t, "currentBgObj").activeSelf));

        // Escape closes the table and leaves the board as the current screen.
        Input.Press(KeyCode.Escape);
        Host.RunSeconds(0.5f);
        Assert.False(table.gameObject.activeInHierarchy);
        Assert.Same(board.gameObject, UIController.Instance.GetCurrentScreenObj());
        Assert.Empty(Host.Errors);

        // A player in league 7 is in the second tier: the first row is passed and the second is current.
        ShopRewardsTests.StartToLobby(account => account["AccountDetails"]["scriptData"]["league"] = 7);
        Click(OpenLeaderboard(Board), "leagueStructBtn");
        tiers = SceneKit.Get<LeagueStructureItem[]>(UIController.Instance.LeagueStructureView, "items");
        Assert.Equal(new[] { true, false, false, false }, tiers.Select(t => Field(t, "passBgObj").activeSelf));
        Assert.Equal(new[] { false, true, false, false }, tiers.Select(t => Field(t, "currentBgObj").activeSelf));
    }

    [Fact]
    public void LeaderboardTabsShowThePlayersPositionAndAServerErrorItsMessage()
    {
        Assert.True(Game.StartToLobby());
        var board = OpenLeaderboard(Board);
        Assert.True(Field(board, "leagueProgress").activeSelf);

        Click(board, "topLeagueBtn");
        // The top league tab asks for board type 1 and hides the league progress.
        Assert.Equal(1, GameSparksServer.Sent.Last().GetInt("boardType"));
        Assert.False(Field(board, "leagueProgress").activeSelf);
        // The position text takes myRank from the answer.
        Assert.Equal("MY POSITION: 2", TextOf(board, "currentRankText"));

        GameSparksServer.Handle("GetLeaderBoard", request => GameSparksServer.Error("board closed"));
        Click(board, "currentLeagueBtn");
        Assert.Equal(ServerErrorLocalization.GetLocalization("{\"error\":\"board closed\"}"), Game.ModalMessage());
        // When the board request fails, the empty warning replaces the scroll list.
        Assert.True(Field(board, "emptyWarning").activeSelf);
        Assert.False(Field(board, "loopVerticalScrollRect").activeSelf);
    }

    [Fact]
    public void NewsAtStartShowsEachItemAndOpensItsLink()
    {
        Game.Start();
        // The news answer is registered before sign-in because the news view opens on entering the
        // lobby.
        GameSparksServer.Handle("GetNews", request => GameSparksServer.Parse(@"{""scriptData"": {""newsList"": [
            {""Title"": ""SEASON 2"", ""ShortTitle"": ""SEASON"", ""Date"": ""2026-08-01"", ""Datas"": [
                {""Type"": 0, ""Content"": ""New leagues are open.""}, {""Type"": 1, ""Content"": ""news_banner_1""},
                {""Type"": 2, ""Content"": ""https://example.com/season2""}]},
            {""Title"": ""MAINTENANCE"", ""ShortTitle"": ""SERVER"", ""Date"": ""2026-08-03"", ""Datas"": [{""Type"": 0, ""Content"": ""Back at noon.""}]}]}}"));
        Host.RunUntil(Game.LoginButtonShown, 600);
        Game.SignInAsGuest();
        Assert.True(Host.RunUntil(Game.LobbyShown, 3000));
        Host.RunSeconds(0.5f);

        var news = UIController.Instance.NewsView;
        Assert.True(news.gameObject.activeInHierarchy);
        var content = news.GetComponentInChildren<NewsContent>();
        var buttons = news.GetComponentsInChildren<NewsButton>();
        Assert.Equal(new[] { "SEASON", "SERVER" }, buttons.Select(b => TextOf(b, "titleText")));
        // The first item opens by default; the content uses the full Title while the buttons use
        // ShortTitle.
        Assert.Equal("SEASON 2 2026-08-01", TextOf(content, "titleText") + " " + TextOf(content, "dateText"));
        // A type 1 entry names the sprite the content shows.
        Assert.Equal("news_banner_1", content.GetComponentInChildren<Image>().sprite.name);

        EventSystem.Click(content.GetComponentInChildren<NewsLinkBtn>().gameObject);
        // A type 2 entry becomes a link button, and clicking it opens its content as a URL.
        Assert.Equal(new[] { "https://example.com/season2" }, Application.OpenedURLs);

        EventSystem.Click(buttons[1].gameObject);
        Host.RunSeconds(0.5f);
        Assert.Equal("MAINTENANCE", TextOf(content, "titleText"));
        // Only texts directly under contentRoot are counted, so the second item shows its one type
        // 0 paragraph.
        Assert.Equal(new[] { "Back at noon." }, content.GetComponentsInChildren<Text>().Where(t => t.transform.parent == SceneKit.Get<Transform>(content, "contentRoot")).Select(t => t.text));
        // The second item has no type 2 entry, so no link button is left from the first one.
        Assert.Null(content.GetComponentInChildren<NewsLinkBtn>());

        Click(news, "closeBtn");
        Assert.False(news.gameObject.activeInHierarchy);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void OwnProfileRenamesThePlayerAndRefusesAnEmptyName()
    {
        Assert.True(Game.StartToLobby());
        Click(UIController.Instance.TopBarController, "profileButton");
        var profile = UIController.Instance.PlayerProfileView;
        Assert.Same(profile.gameObject, UIController.Instance.GetCurrentScreenObj());
        // The own profile shows the player ID and, unlike another player's profile, a rename
        // button.
        Assert.Equal(new[] { "RAVEN", "6", "100042", "BRONZE 4" }, new[] { "nameText", "levelText", "idText", "leagueNameText" }.Select(f => TextOf(profile, f)));
        Assert.Equal(2, profile.GetComponentsInChildren<PlayerProfileVehicleTag>().Length);

        Click(profile, "changeNameBtn");
        var rename = SceneKit.Get<ChangeNameView>(profile, "changeNameView");
        var input = SceneKit.Get<InputField>(rename, "nameInput");
        Assert.True(rename.gameObject.activeInHierarchy);
        Assert.Equal("RAVEN", input.text);

        // A name of spaces only is refused as empty, without any ChangeUserDetails request.
        input.text = "   ";
        Click(rename, "confirmBtn");
        Assert.Equal("Name cannot be empty", TextOf(UIController.Instance.FadeOutModal, "messageText"));
        Assert.DoesNotContain("ChangeUserDetails", GameSparksServer.SentKeys());

        // An empty answer object is enough for the rename to succeed.
        GameSparksServer.Handle("ChangeUserDetails", request => GameSparksServer.Parse("{}"));
        input.text = "Falcon";
        Click(rename, "confirmBtn");
        Assert.Equal("Falcon", GameSparksServer.Sent.Last().GetString("displayName"));
        Assert.False(rename.gameObject.activeInHierarchy);
        Assert.Equal("Falcon", TextOf(profile, "nameText"));
        // The new name reaches both the profile and the top bar.
        Assert.Equal("Falcon", TextOf(UIController.Instance.TopBarController, "nameText"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void SettingsSwitchMusicAndCameraCenteringAndRelinkBackToLogin()
    {
        // From the hangar screen, so its equipped parts and bars go with the relink.
        HangarRoomTests.OpenHangar();
        Assert.Contains("HangarBgMusic", DarkTonic.MasterAudio.MasterAudio.PlayingGroups);
        Click(UIController.Instance.TopBarController, "settingsButton");
        var settings = UIController.Instance.SettingsView;
        Assert.True(settings.gameObject.activeInHierarchy);
        Assert.Equal("PLAYER ID: 100042", TextOf(settings, "idText"));

        // Clicking the slider background sets music volume to 0, stops the hangar music group and
        // moves the slider to 0.
        Click(settings, "musicSliderBg");
        Assert.Equal(0f, GameMain.Instance.IxsaNiaSettings.MusicVolume);
        Assert.DoesNotContain("HangarBgMusic", DarkTonic.MasterAudio.MasterAudio.PlayingGroups);
        Assert.Equal(0f, SceneKit.Get<Slider>(settings, "musicSlider").value);
        Click(settings, "camCenteringSliderBg");
        // The default 1 passed here means a 0 can only come from the setting having been written.
        Assert.Equal(0, PlayerPrefs.GetInt("AutoCameraCentering", 1));

        Click(settings, "googleBtn");
        // The relink asks for confirmation first, and confirming returns to the login screen.
        Assert.Equal("Re-Login", Game.ModalMessage());
        EventSystem.Click(SceneKit.Get<Button>(UIController.Instance.ModalView, "confirmBtn").gameObject);
        Assert.True(Host.RunUntil(Game.LoginButtonShown, 600));
        // The chosen login type is kept in PlayerPrefs after the relink.
        Assert.Equal("Google", PlayerPrefs.GetString("LoginType"));
        Assert.Empty(Host.Errors);
    }
}
