/*
 * Runs the game's start-up and guest sign-in through a test host that steps until a condition
 * holds or a limit passes, then checks the shared GameMain and ExoAssetControl singletons. Every
 * test calls Game.Start first, and the sign-in tests register fake GameSparks replies before the
 * login button appears.
 */
using System.Linq;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Util;
using Xunit;

/// <summary>Start and data load, sign-in to the hangar, through the example's scenes.</summary>
public class StartTests
{
    [Fact]
    public void DataAndRecipesAreLoadedBeforeTheLoginShows()
    {
        Game.Start();
        // Asserting this result fails the test outright instead of checking caches that may still
        // be loading.
        Assert.True(Host.RunUntil(() => Game.LoginButtonShown(), 600));

        Assert.True(GameMain.Instance.IsDataReady);
        var assets = ExoAssetControl.Instance;
        Assert.Equal(3, assets.VehicleDataCache.Count);
        Assert.Equal(15, assets.AttachmentDataCache.Count);
        Assert.NotEmpty(assets.GunSpecDataCache);
        Assert.NotEmpty(assets.SpriteAtlasCache);
        Assert.Equal(9, GameMain.Instance.CraftRequirements.Length);
        Assert.All(GameMain.Instance.CraftRequirements, r => Assert.NotNull(r));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void GuestSignInLoadsThePlayerAndOpensTheLobby()
    {
        Game.Start();
        // Entries below 40000 ahead of the materials are passed over, and each material is loaded once.
        var inventory = JObject.Parse(System.IO.File.ReadAllText(Game.AccountPath))["GetPlayerInv"];
        var items = (JArray)inventory["scriptData"]["items"];
        items.Insert(0, JObject.Parse("{\"DataId\": 1, \"JsonData\": \"{\\\"Amount\\\":5}\"}"));
        // Cloning the inserted entry puts two identical DataId 1 entries at the head, so the item
        // assertion after sign-in checks that both are dropped.
        items.Insert(0, items[0].DeepClone());
        // The edited inventory must be registered before sign-in, because sign-in is what requests
        // GetPlayerInv.
        GameSparksServer.Handle("GetPlayerInv", request => GameSparksServer.Parse(inventory.ToString()));
        Host.RunUntil(() => Game.LoginButtonShown(), 600);
        Game.SignInAsGuest();
        Assert.True(Host.RunUntil(Game.LobbyShown, 3000));

        Assert.Equal("Exobot_Hangar", SceneManager.GetActiveScene().name);
        var player = GameMain.Instance.Player;
        Assert.Equal(25000, player.Metal);
        Assert.Equal(350, player.Gems);
        Assert.Equal(new[] { 1001, 1002, 1003 }, player.Mechs.Keys.OrderBy(k => k));
        Assert.Equal(3, player.Mechs[1001].EquippedAttachments[Mech.Data.EquipSide.Front].Count);
        Assert.Equal(new[] { 40001, 40002, 40003, 40004 }, player.Items.Select(i => i.ID));
        Assert.Equal("Device", PlayerPrefs.GetString("LoginType"));
        // Only the start of the lobby's third line is matched, so the text after the level can
        // change freely.
        Assert.Contains("Battle row: Rhino (level 2", Game.LobbyLines()[2]);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void RefusedAccountDetailsShowTheServerErrorAndStayAtLogin()
    {
        Game.Start();
        GameSparksServer.Handle("AccountDetails", request => GameSparksServer.Error("error_999##account locked"));
        Host.RunUntil(() => Game.LoginButtonShown(), 600);
        Game.SignInAsGuest();
        // A fixed run time is used here because a failed sign-in reaches no state to wait for.
        Host.RunSeconds(2f);

        // The expected text comes from the same localization call, so no message is hard-coded.
        Assert.Equal(ServerErrorLocalization.GetLocalization("{\"error\":\"error_999##account locked\"}"), Game.ModalMessage());
        Assert.Equal("Exobot_Login", SceneManager.GetActiveScene().name);
        // GetPlayerInv never being sent shows the refused AccountDetails stopped sign-in before
        // the inventory step.
        Assert.DoesNotContain("GetPlayerInv", GameSparksServer.SentKeys());
    }
}
