/*
 * Plays tutorial chapters from the lobby against a GameSparks handler that keeps the chapter list
 * in the progress field. The tests check where the tutorial's pointer sits, the dialog text, and
 * the progress reports sent. StartWithTutorial seeds that list, starts the game with the
 * PlayerTutorial handler in place, signs in as a guest and waits for the lobby, so the tutorial
 * reads its state from the list. It can be called again within one test to restart with other
 * progress. Each report rewrites the list the handler answers with, so a test can check both the
 * requests, through Reports, and the server's resulting state.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>Tutorial: the chapter steps for the player's progress, the controller, the search, the extra processes and branches, the progress reports.</summary>
public class TutorialTests
{
    /// <summary>The server's tutorial progress: (level, chapter, steps) of each unfinished chapter, updated by each report.</summary>
    List<(int level, string chapter, int steps)> progress;

    /// <summary>Starts to the lobby with the account's tutorial progress as given and the server keeping it.</summary>
    void StartWithTutorial(params (int level, string chapter, int steps)[] chapters)
    {
        StartWithTutorial(null, chapters);
    }

    void StartWithTutorial(JObject accountDetails, params (int level, string chapter, int steps)[] chapters)
    {
        // Copied into a list so the handler can replace and remove chapters as reports arrive.
        progress = chapters.ToList();
        Game.Start();
        // The account override is registered before sign-in so the login reads it instead of the
        // default account.
        if (accountDetails != null) GameSparksServer.Handle("AccountDetails", request => GameSparksServer.Parse(accountDetails.ToString()));
        GameSparksServer.Handle("PlayerTutorial", request =>
        {
            // The chapter is matched by name only; its level plays no part in the lookup.
            int index = progress.FindIndex(p => p.chapter == request.GetString("chapter"));
            int steps = request.GetInt("steps").Value;
            // Reports carry action 1: steps 99 removes the chapter as finished, and any other
            // value replaces its saved steps. Other actions leave the list alone, and every reply
            // returns the whole list.
            if (request.GetInt("action") == 1 && steps == 99) progress.RemoveAt(index);
            else if (request.GetInt("action") == 1) progress[index] = (progress[index].level, progress[index].chapter, steps);
            return GameSparksServer.Data(new { scriptData = new { tutorials = progress.Select(p => new { p.level, p.chapter, p.steps }) } });
        });
        // Waits up to 600 frames for the login button and 3000 for the lobby, then runs one more
        // second before any test reads the tutorial state.
        Host.RunUntil(Game.LoginButtonShown, 600);
        Game.SignInAsGuest();
        Assert.True(Host.RunUntil(Game.LobbyShown, 3000));
        Host.RunSeconds(1f);
    }

    static Transform Prompt()
    {
        // Tests tell which control the tutorial points at by the prompt's parent transform.
        return SceneKit.Get<Transform>(TutorialController.Instance, "promptPoint");
    }

    static string Dialog()
    {
        var tutorial = TutorialController.Instance;
        // Null when the dialog object is inactive, so a test can assert that no dialog is up.
        return SceneKit.Get<GameObject>(tutorial, "dialog").activeSelf ? SceneKit.Get<Text>(tutorial, "dialogText").text : null;
    }

    static void Click(GameObject target, float seconds = 0.5f)
    {
        EventSystem.Click(target);
        // Runs the given seconds after the click, half a second by default, before the caller
        // checks the screen.
        Host.RunSeconds(seconds);
    }

    /// <summary>The steps each progress report sent: "chapter steps".</summary>
    static string[] Reports()
    {
        // Only action-1 requests count; two steps of the upgrade chapter read "UpgradeVehicle 1"
        // and "UpgradeVehicle 2".
        return GameSparksServer.Sent.Where(r => r.GetString("eventKey") == "PlayerTutorial" && r.GetInt("action") == 1)
            .Select(r => r.GetString("chapter") + " " + r.GetInt("steps")).ToArray();
    }

    [Fact]
    public void UpgradeChapterLeadsFromTheLobbyToTheHangarAndReportsEachStep()
    {
        StartWithTutorial((1, "UpgradeVehicle", 0), (1, "UpgradeWeapon", 0));
        var label = UIController.Instance.LobbyManager.GetComponentsInChildren<SelectVehicleButton>()[0];
        Assert.Equal("UpgradeVehicle", TutorialController.Instance.GetCurrentTutorialName());
        Assert.Same(label.GetMenuButton().transform, Prompt().parent);

        // The menu tap is followed by 1.5 seconds before the equip button is expected under the
        // prompt.
        Click(label.GetMenuButton().gameObject, 1.5f);
        Assert.Same(label.GetEquipBtn().transform, Prompt().parent);

        Click(label.GetEquipBtn().gameObject);
        Assert.Same(UIController.Instance.HangarScreen.gameObject, UIController.Instance.GetCurrentScreenObj());
        Assert.Equal("TAP UPGRADE TO MAKE THE VEHICLE STRONGER.", Dialog());
        Assert.False(Prompt().gameObject.activeSelf);
        // Each step is reported once, and the handler's saved entry ends at (1, "UpgradeVehicle",
        // 2).
        Assert.Equal(new[] { "UpgradeVehicle 1", "UpgradeVehicle 2" }, Reports());
        Assert.Equal((1, "UpgradeVehicle", 2), progress[0]);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void NextStepFollowsTheSavedProgress()
    {
        // A vehicle upgrade started (step 4) or a weapon upgrade started (step 5): the branch points at the speed-up.
        foreach (var chapter in new[] { (1, "UpgradeVehicle", 4), (1, "UpgradeWeapon", 5) })
        {
            // Steps 4 and 5 both skip the chapter's screen steps: no pack is current and the
            // pointer is on the lobby's speed-up button.
            StartWithTutorial(chapter);
            Assert.Null(TutorialController.Instance.CurrentPack);
            Assert.Same(UIController.Instance.LobbyManager.GetUpgradeSpeedupBtn().transform, Prompt().parent);
            Assert.True(Prompt().gameObject.activeSelf);
        }

        // Before that the screen's steps run from their start.
        StartWithTutorial((1, "UpgradeVehicle", 2));
        // At step 2 the chapter's screen steps start again from index 0, at the vehicle's menu
        // button.
        Assert.Equal(0, TutorialController.Instance.StepIndex);
        Assert.Same(UIController.Instance.LobbyManager.GetComponentsInChildren<SelectVehicleButton>()[0].GetMenuButton().transform, Prompt().parent);

        // A chapter above the player's level: the lobby points at the battle button.
        StartWithTutorial((10, "BuyWeapon", 0));
        // A level-10 chapter does not start; the pointer goes to the battle button instead.
        Assert.Null(TutorialController.Instance.CurrentPack);
        Assert.Same(UIController.Instance.LobbyManager.GetBattleButton(), Prompt().parent);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void FinishedChapterIsNotShownAgain()
    {
        var account = JObject.Parse(File.ReadAllText(Game.AccountPath));
        var details = (JObject)account["AccountDetails"];
        // The stored account gets two -2 entries in its row and an unlock cost of 500, and is then
        // served as AccountDetails.
        details["scriptData"]["battleList"] = new JArray(1001, 1002, -2, -2);
        details["scriptData"]["hangar_unlock_cost"] = JObject.Parse("{\"id\": 1, \"cost\": 500}");
        StartWithTutorial(details, (1, "UnlockHangar", 0), (1, "BuyVehicle", 0));
        // The unlock reply turns slot 2 into -1 and raises the next cost to 2000.
        GameSparksServer.Handle("UnlockHangarSlot", request => GameSparksServer.Parse(@"{""scriptData"": {""battleList"": [1001, 1002, -1, -2],
            ""hangar_unlock_cost"": {""id"": 1, ""cost"": 2000}, ""balance"": {""Metal"": 24500, ""Gems"": 350}}}"));
        Assert.Equal("THE HANGAR HAS ROOM FOR ONE MORE VEHICLE.", Dialog());

        Click(SceneKit.Get<Button>(TutorialController.Instance, "dialogBtn").gameObject);
        var slot = UIController.Instance.LobbyManager.GetComponentInChildren<EmptySlotButton>();
        Assert.Same(slot.GetUnLockBtn().transform, Prompt().parent);

        Click(slot.GetUnLockBtn().gameObject, 1f);
        // Step 2 and then 99: the 99 report removes UnlockHangar from the server's list, and the
        // tutorial moves on to BuyVehicle at the new slot's setup button.
        Assert.Equal(new[] { "UnlockHangar 2", "UnlockHangar 99" }, Reports());
        Assert.False(GameMain.Instance.Player.Tutorial.HaveTutorial(TutorialChapter.UnlockHangar));
        Assert.Equal("BuyVehicle", TutorialController.Instance.GetCurrentTutorialName());
        Assert.Same(slot.GetSetupVehicleBtn().transform, Prompt().parent);
        Assert.Null(Dialog());
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ExtraProcessesHoldTheStepUntilTheirConditionHolds()
    {
        StartWithTutorial((1, "BuyWeapon", 0));
        Assert.Equal("CRAFT YOUR FIRST WEAPON IN THE WORKSHOP.", Dialog());
        Click(SceneKit.Get<Button>(UIController.Instance.LobbyManager, "craftButton").gameObject);
        var craft = UIController.Instance.CraftView;
        Assert.Same(craft.gameObject, UIController.Instance.GetCurrentScreenObj());
        var weapons = craft.HelpTutorialSearch("CraftFilter:Weapon");
        Assert.Same(weapons.transform, Prompt().parent);

        // The armor filter is not the step's button: the step stays; the weapon filter moves on to the part.
        Click(craft.HelpTutorialSearch("CraftFilter:Armor").gameObject);
        // The armor filter is not the step's target, so StepIndex stays at 0.
        Assert.Equal(0, TutorialController.Instance.StepIndex);
        Click(weapons.gameObject);
        Assert.Equal(1, TutorialController.Instance.StepIndex);
        Assert.Same(craft.HelpTutorialSearch("CraftSelect:10202").transform, Prompt().parent);

        // A part above the player's level does not count; the step's part does.
        Click(craft.HelpTutorialSearch("CraftSelect:10301").gameObject);
        // The level-gated part leaves the step at 1; only 10202 moves the dialog on.
        Assert.Equal(1, TutorialController.Instance.StepIndex);
        Click(craft.HelpTutorialSearch("CraftSelect:10202").gameObject);
        Assert.Equal("TAP CRAFT TO BUILD IT.", Dialog());
        Assert.Empty(Host.Errors);

        // In the hangar only a weapon counts as the step's part.
        StartWithTutorial((1, "UpgradeWeapon", 0));
        var label = UIController.Instance.LobbyManager.GetComponentsInChildren<SelectVehicleButton>()[0];
        Click(label.GetMenuButton().gameObject, 1.5f);
        Click(label.GetEquipBtn().gameObject);
        var parts = UIController.Instance.HangarScreen.PartsLayoutManager.GetComponentsInChildren<DraggingAttachment>();
        // The pointer sits on the first weapon among the hangar's parts; clicking a non-weapon
        // part leaves the step at 0.
        var weapon = parts.First(p => p.Part is Mech.Data.WeaponAttachment);
        Assert.Same(weapon.transform, Prompt().parent);
        Click(parts.First(p => !(p.Part is Mech.Data.WeaponAttachment)).gameObject);
        Assert.Equal(0, TutorialController.Instance.StepIndex);
        Click(weapon.gameObject);
        Assert.Equal("OPEN ITS DETAILS AND UPGRADE IT.", Dialog());
        Assert.Empty(Host.Errors);
    }
}
