using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

public static partial class HangarScene
{
    /// <summary>The profile, leaderboard, league table, news and settings (with the hangar's sound groups), and the tutorial.</summary>
    static void BuildSocial(Transform canvas)
    {
        var leagues = SocialLeagues();

        var profile = Panels.Tagged<PlayerProfileView>(canvas, UIController.ProfileScreen.ScreenTag, "PlayerProfile");
        SceneKit.Set(profile, "leagueStructData", leagues);
        SceneKit.Set(profile, "vehicleTagPrefab", SceneKit.Prefab<PlayerProfileVehicleTag>("VehicleTag"));
        var changeName = SceneKit.Make<ChangeNameView>("ChangeName", profile.transform);
        changeName.gameObject.SetActive(false);
        SceneKit.Set(profile, "changeNameView", changeName);

        var board = Panels.Tagged<LeaderboardView>(canvas, UIController.Leaderboard.ScreenTag, "Leaderboard");
        SceneKit.Set(board, "leagueStructData", leagues);
        SocialChild<LoopScrollRect>(board, "loopVerticalScrollRect").cellPrefab = SceneKit.Prefab<LeaderboardItem>("LeaderboardItem");
        // The district and the points still needed each sit in a row that the view hides as a whole.
        SocialChild<Text>(SceneKit.Obj("District", board.transform), board, "districtText");
        SocialChild<Text>(SceneKit.Obj("NextLeague", board.transform), board, "nextLeagueRemain");

        var table = Panels.Tagged<LeagueStructureView>(canvas, UIController.LeagueStructure.ScreenTag, "LeagueStructure");
        SceneKit.Set(table, "leagueStructData", leagues);
        var rows = new LeagueStructureItem[4];
        for (int i = 0; i < rows.Length; i++)
        {
            rows[i] = SceneKit.Make<LeagueStructureItem>("Tier" + (i + 1), table.transform);
            SceneKit.Set(rows[i], "league", 1 + 5 * i);
        }
        SceneKit.Set(table, "items", rows);

        var settings = Panels.Tagged<SettingsView>(canvas, UIController.Settings.ScreenTag, "Settings");
        // Each switch's background is its button; each switch has an "off" and an "on" label.
        foreach (var field in new[] { "musicSliderBg", "soundSliderBg", "camCenteringSliderBg", "powerSavingSliderBg" })
        {
            SocialChild<Image>(settings, field).gameObject.AddComponent<Button>();
        }
        foreach (var field in new[] { "musicEnableTexts", "soundEnableTexts", "graphicSelectTexts", "camCentetingTexts", "powerSavingTexts" })
        {
            SceneKit.Set(settings, field, new[] { SceneKit.Make<Text>(field + "Off", settings.transform), SceneKit.Make<Text>(field + "On", settings.transform) });
        }

        // The hangar's sound groups, named after the clips of UIController's AudioControl (music and buttons).
        var audio = SceneKit.Make<MasterAudio>("MasterAudio");
        foreach (var group in new[] { "HangarBgMusic", "returnSFX", "clickSFX", "confirmSFX", "speedupSFX" })
        {
            SceneKit.Make<MasterAudioGroup>(group, audio.transform);
        }

        var news = Panels.Tagged<NewsView>(canvas, UIController.NewsViewScreen.ScreenTag, "NewsView");
        var list = SocialChild<NewsList>(news, "newsList");
        SceneKit.Set(list, "newsBtnPrefab", SceneKit.Prefab<NewsButton>("NewsButton", b => b.gameObject.AddComponent<Button>()));
        var content = SocialChild<NewsContent>(list, "content");
        SceneKit.Set(content, "textPrefab", SceneKit.Prefab<Text>("NewsText"));
        SceneKit.Set(content, "imagePrefab", SceneKit.Prefab<Image>("NewsImage"));
        SceneKit.Set(content, "linkBtnPrefab", SceneKit.Prefab<NewsLinkBtn>("NewsLink", b => b.gameObject.AddComponent<Button>()));
        // The body goes after the content's fixed header.
        SceneKit.Obj("Header", SocialChild<RectTransform>(content, "contentRoot"));

        BuildTutorial(canvas);
    }

    /// <summary>A child named after the owner's inspector field, holding a component of type T, set in that field.</summary>
    static T SocialChild<T>(Component owner, string field) where T : Component
    {
        return SocialChild<T>(owner.gameObject, owner, field);
    }

    static T SocialChild<T>(GameObject parent, Component owner, string field) where T : Component
    {
        var child = typeof(T) == typeof(RectTransform) ? SceneKit.Obj(field, parent.transform, null, typeof(RectTransform)).GetComponent<T>() : SceneKit.Make<T>(field, parent.transform);
        SceneKit.Set(owner, field, child);
        return child;
    }

    /// <summary>
    /// The league table asset (LeaderboardStructData) the profile, the leaderboard and the league
    /// table share, from the game data (leagues/league_struct).
    /// </summary>
    static LeaderboardStructData SocialLeagues()
    {
        return Models.DataAsset<LeaderboardStructData>("leagues", "league_struct");
    }
}

public static partial class HangarScene
{
    /// <summary>
    /// The tutorial's scene data: the step list asset of the game data (tutorial/tutorial_steps) and
    /// the chapter branches of the TutorialTrigger, the controller's dialog and prompt, and the equip
    /// animation. The screens the steps name carry their tag and a TutorialSearchButton with the
    /// keywords their steps click.
    /// </summary>
    static void BuildTutorial(Transform canvas)
    {
        var trigger = (TutorialTrigger)SceneKit.Find(typeof(TutorialTrigger));
        SceneKit.Set(trigger, "StepList", Models.DataAsset<TutorialStepList>("tutorial", "tutorial_steps"));
        SceneKit.Set(trigger, "TutorialBranchDict", new Dictionary<TutorialChapter, ITutorialBranch>
        {
            { TutorialChapter.UpgradeVehicle, new UpgradeVehicleBranch() },
            { TutorialChapter.UpgradeWeapon, new UpgradeWeaponBranch() },
        });
        var equipAnim = SceneKit.Obj("TutorialEquipAnim", canvas, null, typeof(RectTransform), typeof(Animator), typeof(TutorialEquipAnim));
        equipAnim.SetActive(false);
        SceneKit.Set(trigger, "tutorialEquipAnim", equipAnim.GetComponent<TutorialEquipAnim>());

        var controller = (TutorialController)SceneKit.Find(typeof(TutorialController));
        var dialog = SceneKit.Obj("dialog", controller.transform, null, typeof(RectTransform));
        dialog.SetActive(false);
        SceneKit.Set(controller, "dialog", dialog);
        SocialChild<Text>(dialog, controller, "dialogText");
        SocialChild<Button>(dialog, controller, "dialogBtn");
        SocialChild<RectTransform>(controller, "promptPoint").gameObject.SetActive(false);
    }
}
