using System.Linq;
using DraraVan;
using GameSparks.Core;
using IxsaNia;
using Mech.Data;
using Newtonsoft.Json.Linq;
using NWH.VehiclePhysics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Driving, firing and hits, damage and destruction, skills, weapon abilities,
/// self-destruct, in the battle the example's scenes build: one bot a team ("npc00" the
/// player's teammate, "npc10" the enemy), the player in the Rhino (a car; its Longshot, Vulcan,
/// Auto Rifle and Hellfire) or the Mantis (walks; its Scatter, grenade launcher and Auto Missile).
/// </summary>
public class CombatTests
{
    const int Rhino = 0, Mantis = 1;

    /// <summary>Into the battle with one bot a team, the player's mech chosen from the selection panel, until the game runs and every mech is built.</summary>
    static GameObject Battle(int mech = Rhino, string skill = null)
    {
        BattleStartTests.EnterBattle(BattleStartTests.Bots(1));
        return Start(mech, skill);
    }

    /// <summary>
    /// Chooses the mech (with that skill, if any), then frames until the game runs and every mech
    /// is built; the enemies wait far to the player's right, out of its aim, until a test places
    /// them.
    /// </summary>
    static GameObject Start(int mech, string skill, int botsPerTeam = 1)
    {
        if (skill != null) MatchmakingControl.Instance.PlayerMechs[BattleStartTests.PlayerId][mech].Vehicle.VehicleSkill = Skill(skill);
        var panel = SceneKit.Get<GameObject>(MechSelectionControl.Instance, "panelRoot");
        Assert.True(Host.RunUntil(() => panel.activeInHierarchy, 600));
        EventSystem.Click(SceneKit.Get<Button[]>(MechSelectionControl.Instance, "mechSelectButtons")[mech].gameObject);
        var bots = AIControlCenter.Instance.GeneratedAIEntities;
        var aside = MechSpawnControl.Instance.GetSpawnPoint(0, 0).position + new Vector3(500f, 0f, 0f);
        Assert.True(Host.RunUntil(() =>
        {
            foreach (var bot in bots.Where(b => b.Key.StartsWith("npc1") && b.Value != null)) bot.Value.transform.position = aside + Vector3.forward * 20f * (bot.Key[4] - '0');
            var player = BattleStartTests.Player();
            return MatchmakingControl.Instance.IsGameStarted && player != null && player.GetComponent<MechNetworkSetup>().Isinitialized
                && bots.Count == 2 * botsPerTeam && bots.Values.All(b => b.GetComponent<BehaviorDesigner.Runtime.BehaviorTree>() != null && b.GetComponent<BehaviorDesigner.Runtime.BehaviorTree>().enabled);
        }, 1800));
        return BattleStartTests.Player();
    }

    /// <summary>A skill bundle of the data (skill/name), for a test to give a vehicle.</summary>
    static VehicleSkillSettins Skill(string name)
    {
        return Models.DataAsset<VehicleSkillSettins>("skill", name);
    }

    static GameObject Bot(string id)
    {
        return AIControlCenter.Instance.GeneratedAIEntities[id];
    }

    /// <summary>Sets a mech down at offset from the player (the enemy keeps facing the player).</summary>
    static GameObject Place(string id, GameObject player, Vector3 offset)
    {
        var bot = Bot(id);
        bot.transform.position = player.transform.position + offset;
        bot.GetComponent<Rigidbody>().velocity = Vector3.zero;
        return bot;
    }

    static Transform Canvas()
    {
        return GameObject.FindWithTag(BattleScene.MainUITag).transform.Find("Canvas");
    }

    static Firearm Gun(GameObject mech, string model)
    {
        return mech.GetComponentsInChildren<Firearm>().Single(g => g.Name == model);
    }

    /// <summary>A part of the mech (the first, or the one of that model).</summary>
    static Status Part(GameObject mech, string model = null)
    {
        return mech.GetComponent<MechInfo>().MechStatus.First(s => !(s is SpaceEntityStatus) && !(s is MechShield)
            && (model == null || s.GetComponent<UI.Battle.Presenters.AttachmentHitPointPresenter>().Paramters.Attachment.Model == model));
    }

    static int Hull(GameObject mech)
    {
        return mech.GetComponent<SpaceEntityStatus>().HitPoint.Value;
    }

    static WeaponStatusHandler WeaponButton(string model)
    {
        return WeaponTypeGenerator.Instance.WeaponButtonHandlers.Single(b => SceneKit.Get<Firearm>(b, "weapon").Name == model);
    }

    /// <summary>The turn from one heading to another, -180 to 180 degrees.</summary>
    static float Turn(float from, float to)
    {
        float turn = (to - from) % 360f;
        return turn > 180f ? turn - 360f : turn < -180f ? turn + 360f : turn;
    }

    static void Press(GameObject button)
    {
        EventSystem.Send(button, EventTriggerType.PointerDown, new PointerEventData());
    }

    static void Release(GameObject button)
    {
        EventSystem.Send(button, EventTriggerType.PointerUp, new PointerEventData());
    }

    // Driving -------------------------------------------------------------------------------

    [Fact]
    public void TheStickDrivesTheCarAndTheCameraFollowsItAndTurnsWithADrag()
    {
        var player = Battle();
        var car = player.GetComponentInChildren<VehicleController>();
        var camera = Camera.main.GetComponent<CameraController>();
        Assert.Equal(VehicleControlStyle.Car, player.GetComponent<MechInfo>().Definition.ControlStyle);
        Assert.Same(player.transform, camera.Target);

        UltimateJoystick.SetAxes("Movement", 0f, 1f);
        Host.RunSeconds(0.3f);
        Assert.Equal(1f, car.input.Vertical);
        Assert.Equal(0f, car.input.Horizontal, 3);
        // Right of the camera: full throttle, steering right; back: reverse.
        UltimateJoystick.SetAxes("Movement", 1f, 0f);
        Host.RunSeconds(0.3f);
        Assert.Equal(1f, car.input.Vertical);
        Assert.Equal(1f, car.input.Horizontal, 3);
        UltimateJoystick.SetAxes("Movement", 0f, -1f);
        Host.RunSeconds(0.3f);
        Assert.Equal(-1f, car.input.Vertical);
        UltimateJoystick.SetAxes("Movement", 0f, 0f);
        Host.RunSeconds(0.3f);
        Assert.Equal(0f, car.input.Vertical);

        // The camera stays behind the car; a drag across the screen turns it to the right.
        Assert.True(camera.transform.position.z < player.transform.position.z);
        float heading = camera.transform.eulerAngles.y;
        for (int i = 0; i < 20; i++)
        {
            Input.SetTouches(new Touch { fingerId = 1, phase = i == 0 ? TouchPhase.Began : TouchPhase.Moved, position = new Vector2(900 + 10 * i, 400), deltaPosition = new Vector2(i == 0 ? 0 : 10, 0) });
            Host.RunFrame();
        }
        Assert.True(camera.IsManuallyRotate);
        Assert.InRange(Turn(heading, camera.transform.eulerAngles.y), 3f, 90f);
        Input.SetTouches(new Touch { fingerId = 1, phase = TouchPhase.Ended, position = new Vector2(1100, 400) });
        Host.RunFrame();
        Host.RunFrame();
        Assert.False(camera.IsManuallyRotate);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void AWalkerTurnsToTheKeysAndTheStickWinsOverThem()
    {
        var player = Battle(Mantis);
        var movement = player.GetComponentInChildren<Mech.MechMovement>();
        var animator = player.GetComponent<AnimatorStateHandler>();
        Assert.Equal(VehicleControlStyle.Mech, player.GetComponent<MechInfo>().Definition.ControlStyle);
        float heading = player.transform.eulerAngles.y;

        Input.SetAxis("Horizontal", -1f);
        Host.RunSeconds(1f);
        Assert.InRange(Turn(heading, player.transform.eulerAngles.y), -120f, -30f);
        Assert.True(animator.GetFloat("Velocity") > 0f);
        Assert.True(animator.GetBool("IsMoving"));

        // The keys still hold left, the stick goes right: the mech turns right.
        UltimateJoystick.SetAxes("Movement", 1f, 0f);
        Host.RunSeconds(2f);
        Assert.True(Turn(heading, player.transform.eulerAngles.y) > 30f);
        Assert.True(Vector3.Angle(Camera.main.transform.right, movement.MoveDirection) < 1f);

        // Standing on the ground while touching another collider keeps it grounded; leaving the ground clears it.
        var ground = GameObject.Find("Ground").GetComponent<Collider>();
        movement.gameObject.SendMessage("OnTriggerStay", ground);
        movement.gameObject.SendMessage("OnTriggerStay", Part(player).GetComponent<Collider>());
        Assert.True(movement.IsGrounded);
        movement.gameObject.SendMessage("OnTriggerExit", ground);
        Assert.False(movement.IsGrounded);
        Assert.Empty(Host.Errors);
    }

    // Firing and hits -----------------------------------------------------------------------

    [Fact]
    public void AutoFireAtAnEnemyInRangeTakesTheAimedPartsHitPoints()
    {
        var player = Battle();
        var enemy = Place("npc10", player, new Vector3(0f, 0f, 45f));
        var part = Part(enemy);
        var gunControl = player.GetComponentInChildren<ExobotGunControl>();
        int hull = Hull(enemy);
        Host.RunSeconds(0.5f);

        // The aim is on the part's body (its collider's center), not its pivot.
        Assert.Same(enemy.transform, player.GetComponentInChildren<ExobotAimControl>().Target);
        Assert.True(gunControl.Aim.IsOnAttachment);
        Assert.Equal(part.transform.TransformPoint(part.GetComponent<BoxCollider>().center), gunControl.Aim.Position);
        Assert.True(Host.RunUntil(() => part.HitPoint.Value < part.MaxHitPoint, 300));
        // A part's damage is also the vehicle's.
        Assert.True(hull - Hull(enemy) >= part.MaxHitPoint - part.HitPoint.Value);
        Assert.True(Gun(player, "1x1Rifle").CurrentAmmo < 30);
        Assert.Equal(5, Gun(player, "3x1Sniper").CurrentAmmo);

        // With the target out of sight the camera tilt eases back to level.
        var aim = player.GetComponentInChildren<ExobotAimControl>();
        var camera = SceneKit.Get<CameraController>(aim, "cameraCtrl");
        enemy.transform.position = player.transform.position - player.transform.forward * 300f;
        camera.RotationTilt = Quaternion.Euler(-20f, 0f, 0f);
        Host.RunSeconds(2.5f);
        Assert.Null(aim.Target);
        Assert.True(Vector3.Angle(camera.RotationTilt * Vector3.forward, Vector3.forward) < 5f);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void EachAutoGunFiresOnlyWithinItsRange()
    {
        var player = Battle();
        Place("npc10", player, new Vector3(0f, 0f, 320f));
        Host.RunSeconds(2f);
        // The Auto Rifle reaches 350, the Vulcan 300; the Hellfire fires from 250 on.
        Assert.True(Gun(player, "1x1Rifle").CurrentAmmo < 30);
        Assert.Equal(100, Gun(player, "2x1MachineGun").CurrentAmmo);
        Assert.True(Gun(player, "2x2Jericho").CurrentAmmo < 2);

        Place("npc10", player, new Vector3(0f, 0f, 45f));
        int jericho = Gun(player, "2x2Jericho").CurrentAmmo;
        Host.RunSeconds(1f);
        Assert.True(Gun(player, "2x1MachineGun").CurrentAmmo < 100);
        Assert.Equal(jericho, Gun(player, "2x2Jericho").CurrentAmmo);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ABulletWhoseTargetIsGoneFliesOnAndReturnsToThePool()
    {
        var player = Battle();
        var rifle = Gun(player, "1x1Rifle");
        // A crate high above the field, 3 ahead of a bullet the rifle fires (5 a frame).
        var crate = SceneKit.Obj("Crate", null, null, typeof(BoxCollider));
        crate.transform.position = new Vector3(0f, 100f, 3f);
        var bullet = PathologicalGames.PoolManager.Pools["FX"].Spawn(rifle.BulletProjectile, new Vector3(0f, 100f, 0f), Quaternion.identity).GetComponent<BulletProjectile>();
        bullet.Velocity = 300f;
        bullet.LifeTime = 1f;
        bullet.Weapon = rifle;
        bullet.ImpactFX = rifle.ImpactFX;
        bullet.ImpactWhiffFX = rifle.ImpactWhiffFX;
        Host.RunFrame();

        // The bullet finds the crate in the frame the crate is destroyed.
        Object.Destroy(crate);
        Host.RunFrame();
        Host.RunFrame();
        Assert.True(bullet.transform.position.z > 3f);
        Host.RunSeconds(1.2f);
        Assert.False(bullet.gameObject.activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void HitsAndSplashSpareTeammatesAndSplashReachesOnlyItsRadius()
    {
        var player = Battle(Mantis);
        // Only the grenade launcher is at work (damage 180, splash 60% within 8).
        foreach (var gun in player.GetComponentsInChildren<Firearm>()) gun.GunState = WeaponState.Destroyed;
        var grenades = (IWeaponReaction)Gun(player, "2x1FragLauncher");
        var ally = Place("npc00", player, new Vector3(-30f, 0f, 60f));
        var enemy = Place("npc10", player, new Vector3(30f, 0f, 60f));
        Host.RunFrame();
        var allyPart = Part(ally);
        var enemyPart = Part(enemy);
        int allyHull = Hull(ally), enemyHull = Hull(enemy);

        grenades.OnHitTarget(allyPart.transform.position, allyPart.gameObject);
        Assert.Equal(allyPart.MaxHitPoint, allyPart.HitPoint.Value);
        Assert.Equal(allyHull, Hull(ally));

        // A blast 7 in front of the enemy's part reaches it (not the hull, 9 from it), one 9 in
        // front does not; the part's damage is also the vehicle's.
        var front = enemyPart.transform.TransformPoint(enemyPart.GetComponent<BoxCollider>().center + new Vector3(0f, 0f, 1f));
        grenades.ApplySplashDamage(front + enemyPart.transform.forward * 9f);
        Assert.Equal(enemyPart.MaxHitPoint, enemyPart.HitPoint.Value);
        Assert.Equal(enemyHull, Hull(enemy));
        grenades.ApplySplashDamage(front + enemyPart.transform.forward * 7f);
        Assert.Equal(enemyPart.MaxHitPoint - 108, enemyPart.HitPoint.Value);
        Assert.Equal(enemyHull - 108, Hull(enemy));
        // A direct hit deals the full damage to the part, then splashes the vehicle.
        grenades.OnHitTarget(enemyPart.transform.position, enemyPart.gameObject);
        Assert.True(enemyPart.IsDead);
        Assert.Equal(enemyHull - 108 - 180 - 108, Hull(enemy));
        Assert.Empty(Host.Errors);
    }

    // Damage and destruction ----------------------------------------------------------------

    [Fact]
    public void APartAtZeroBreaksOffAndBlastsItsNeighbourAndTheKillGoesToTheLastAttacker()
    {
        var player = Battle(Mantis);
        var enemy = Bot("npc10");
        var ally = Bot("npc00");
        // The Auto Missile (200, blast 80) beside the Side Shield (600) on the Mantis's right.
        var missile = Part(player, "2x1Missile");
        var sideShield = Part(player, "1x2SideShield");
        var hits = enemy.GetComponent<CombatDamageHandler>();
        int hull = Hull(player);

        hits.ApplyDamage(missile.transform.position, missile.gameObject, missile.MaxHitPoint - 1, missile.Index);
        Host.RunFrame();
        Assert.Equal(1, missile.HitPoint.Value);
        Assert.False(missile.IsDead);
        hits.ApplyDamage(missile.transform.position, missile.gameObject, 1, missile.Index);
        Host.RunFrame();
        Assert.True(missile.IsDead);
        Assert.Equal(WeaponState.Destroyed, missile.GetComponent<Firearm>().GunState);
        Assert.True(SceneKit.Get<GameObject>(WeaponButton("2x1Missile"), "brokenEntity").activeSelf);
        Assert.Null(missile.transform.parent);
        Assert.Equal(BattleScene.Layer("AntiStuck"), missile.gameObject.layer);
        Assert.Equal(sideShield.MaxHitPoint - 80, sideShield.HitPoint.Value);
        // A part's damage is also the vehicle's; the blast comes through the "ApplyDamage" RPC
        // from the mech itself.
        Assert.Equal(hull - missile.MaxHitPoint - 80, Hull(player));
        Assert.Same(player, player.GetComponent<MechInfo>().LastHitPlayer);

        // The teammate hits first, the player last: the kill is the player's, and the player
        // sees the damage it dealt.
        var status = enemy.GetComponent<SpaceEntityStatus>();
        ally.GetComponent<CombatDamageHandler>().ApplyDamage(enemy.transform.position, enemy, 100, status.Index);
        player.GetComponent<CombatDamageHandler>().ApplyDamage(enemy.transform.position, enemy, 100000, status.Index);
        Assert.True(status.IsDead);
        Assert.False(enemy.GetComponent<Targetable>().IsActive);
        Host.RunSeconds(0.8f);
        Assert.Contains(DamageTextGenerator.Instance.GetComponentsInChildren<Text>(), t => t.text == "100000");
        var records = PlayerRecordControl.Instance.GetGSFormatRecord();
        Assert.Equal(1, records[BattleStartTests.PlayerId].kill);
        Assert.Equal(0, records["npc00"].kill);
        var messages = BroadcastMessageControl.Instance.GetComponentsInChildren<Text>(true).Select(t => t.text).ToList();
        Assert.Contains("RAVEN", messages);
        Assert.Contains("Bot 10", messages);
        Assert.Equal("Enemy Destroyed", SceneKit.Get<Text>(BattleNotificationControl.Instance, "notificationText").text);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void AShieldFallsAtZeroAndTheDestroyedMechIsReplacedByTheOneChosen()
    {
        var player = Battle();
        var enemy = Bot("npc10").GetComponent<CombatDamageHandler>();
        var shield = player.GetComponentInChildren<MechShield>();
        int hull = Hull(player);

        // The Rhino's shield (800) takes its hits; as a part's, its damage is also the vehicle's.
        enemy.ApplyDamage(shield.transform.position, shield.gameObject, 500, shield.Index);
        Assert.Equal(shield.MaxHitPoint - 500, shield.HitPoint.Value);
        Assert.Equal(hull - 500, Hull(player));
        enemy.ApplyDamage(shield.transform.position, shield.gameObject, 500, shield.Index);
        Assert.True(shield.IsDead);
        Assert.False(shield.gameObject.activeSelf);
        Assert.False(shield.GetComponent<Collider>().enabled);
        enemy.ApplyDamage(shield.transform.position, shield.gameObject, 500, shield.Index);
        Assert.Equal(0, shield.HitPoint.Value);

        var status = player.GetComponent<SpaceEntityStatus>();
        enemy.ApplyDamage(player.transform.position, player, 100000, status.Index);
        Host.RunFrame();
        Assert.True(status.IsDead);
        Assert.Null(Camera.main.GetComponent<CameraController>().Target);
        var panel = SceneKit.Get<GameObject>(MechSelectionControl.Instance, "panelRoot");
        Host.RunSeconds(2.8f);
        Assert.False(panel.activeSelf);
        Assert.True(Host.RunUntil(() => panel.activeSelf, 30));
        var buttons = SceneKit.Get<Button[]>(MechSelectionControl.Instance, "mechSelectButtons");
        Assert.False(buttons[Rhino].interactable);
        EventSystem.Click(buttons[Mantis].gameObject);

        Assert.True(Host.RunUntil(() => BattleStartTests.Player() != player && BattleStartTests.Player().GetComponent<MechNetworkSetup>().Isinitialized, 600));
        var mantis = BattleStartTests.Player();
        Assert.Equal("Mantis", mantis.GetComponent<MechInfo>().Data.Mechs[mantis.GetComponent<MechInfo>().Data.PilotData.OperatingVehicleIndex].Vehicle.Name);
        Assert.Same(mantis.transform, Camera.main.GetComponent<CameraController>().Target);
        Assert.True(player == null);
        Assert.Empty(Host.Errors);
    }

    // Skills --------------------------------------------------------------------------------

    [Fact]
    public void TheSkillButtonCastsAJumpThatCoolsDownBeforeTheNextCast()
    {
        var player = Battle(Mantis);
        var button = Canvas().Find("LowerRightButtons/SkillButton").gameObject;
        var label = button.transform.Find("CooldownIcon/TimerLabel").GetComponent<Text>();
        var body = player.GetComponent<Rigidbody>();
        Assert.True(button.activeInHierarchy);

        EventSystem.Click(button);
        Host.RunSeconds(0.5f);
        Assert.True(body.velocity.y > 5f);
        Assert.True(player.GetComponent<JumpSkill>().IsUsing);
        Assert.Equal("07.8", label.text);

        // A press while it cools down casts nothing; once cooled, it jumps again.
        Host.RunSeconds(4f);
        EventSystem.Click(button);
        Host.RunSeconds(0.5f);
        Assert.Equal("03.3", label.text);
        Assert.InRange(body.velocity.y, -1f, 1f);
        Host.RunSeconds(3.4f);
        Assert.Equal("", label.text);
        EventSystem.Click(button);
        Host.RunSeconds(0.5f);
        Assert.True(body.velocity.y > 5f);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ACloakedMechCannotBeTargetedNorFireUntilAHitRevealsIt()
    {
        var player = Battle(Rhino, "cloak");
        var enemy = Place("npc10", player, new Vector3(0f, 0f, 45f));
        var cloak = player.GetComponent<InvisibleSkill>();
        var targetable = player.GetComponent<Targetable>();
        var search = enemy.GetComponentInChildren<MechSearchTarget>(true);

        EventSystem.Click(Canvas().Find("LowerRightButtons/SkillButton").gameObject);
        Host.RunSeconds(0.5f);
        Assert.True(cloak.IsUsing);
        Assert.False(targetable.IsActive);
        int ammo = Gun(player, "1x1Rifle").CurrentAmmo;
        Host.RunSeconds(1f);
        Assert.Equal(ammo, Gun(player, "1x1Rifle").CurrentAmmo);
        search.InitTargetableObjects(new[] { targetable });
        Assert.Null(search.GetNearestTargetableByAngle(180f, 1000f, false));

        enemy.GetComponent<CombatDamageHandler>().ApplyDamage(player.transform.position, player, 10, player.GetComponent<SpaceEntityStatus>().Index);
        Assert.False(cloak.IsUsing);
        Assert.True(targetable.IsActive);
        Assert.Same(player.transform, search.GetNearestTargetableByAngle(180f, 1000f, false));
        Host.RunSeconds(1f);
        Assert.True(Gun(player, "1x1Rifle").CurrentAmmo < ammo);
        Assert.Empty(Host.Errors);
    }

    // Weapon abilities ----------------------------------------------------------------------

    [Fact]
    public void TheSniperScopeZoomsAndItsFireButtonShootsOneBoostedShot()
    {
        var player = Battle();
        var enemy = Place("npc10", player, new Vector3(0f, 0f, 150f));
        var camera = Camera.main;
        var canvas = Canvas();
        var scope = canvas.Find("Aim Icon/Sniper Scope").gameObject;
        var fire = canvas.Find("Special Ability Fire Button").gameObject;
        var sniper = Gun(player, "3x1Sniper");
        var button = WeaponButton("3x1Sniper");
        // The others keep quiet, so that only the sniper's shot strikes.
        foreach (var gun in player.GetComponentsInChildren<Firearm>()) if (gun != sniper) gun.GunState = WeaponState.Destroyed;
        Host.RunSeconds(2f);
        Assert.True(player.GetComponentInChildren<ExobotGunControl>().Aim.IsOnAttachment);

        Press(button.gameObject);
        Release(button.gameObject);
        Host.RunSeconds(0.5f);
        Assert.Equal(10f, camera.fieldOfView, 3);
        Assert.Equal(CameraMode.Sniper, camera.GetComponent<CameraController>().CameraMode);
        Assert.True(scope.activeSelf && fire.activeSelf);
        Assert.False(GameObject.FindWithTag(BattleScene.JoystickUITag).transform.Find("Canvas/Ultimate Joystick Movement/Joystick").gameObject.activeSelf);
        Assert.All(WeaponTypeGenerator.Instance.WeaponButtonHandlers.Where(b => b != button), b => Assert.False(b.IsAvailable));

        // The Longshot's 416 with the Reactor's +15% attack beside it (91 more damage, as the
        // hangar's sheet has it); a part's damage is also the vehicle's.
        int hull = Hull(enemy);
        EventSystem.Click(fire);
        Host.RunSeconds(0.5f);
        Assert.Equal(4, sniper.CurrentAmmo);
        Assert.True(Part(enemy).IsDead);
        Assert.Equal(hull - 507, Hull(enemy));

        EventSystem.Click(canvas.Find("Special Ability Cancel Button").gameObject);
        Host.RunSeconds(0.5f);
        Assert.Equal(60f, camera.fieldOfView, 3);
        Assert.Equal(CameraMode.Normal, camera.GetComponent<CameraController>().CameraMode);
        Assert.False(scope.activeSelf || fire.activeSelf);
        Assert.True(WeaponButton("1x1Rifle").IsAvailable);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void TheStrikerChargesWhileHeldAndFiresEachFullCharge()
    {
        // The Striker (2013) in the Rhino's left slot, in place of the Auto Rifle (2004).
        Game.Start();
        var inventory = JObject.Parse(System.IO.File.ReadAllText(Game.AccountPath))["GetPlayerInv"];
        foreach (var item in inventory["scriptData"]["inventory"])
        {
            var part = JObject.Parse((string)item["JsonData"]);
            if ((int)part["PlayerPartId"] == 2004) part.Merge(JObject.FromObject(new { MechIndex = 0, EquippedSide = 0, EquippedGrid = new { X = -1, Y = -1 } }));
            if ((int)part["PlayerPartId"] == 2013) part.Merge(JObject.FromObject(new { MechIndex = 1001, EquippedSide = 4, EquippedGrid = new { X = 1, Y = 0 } }));
            item["JsonData"] = part.ToString(Newtonsoft.Json.Formatting.None);
        }
        var answer = GameSparksServer.Parse(inventory.ToString());
        GameSparksServer.Handle("GetPlayerInv", request => answer);
        Host.RunUntil(Game.LoginButtonShown, 600);
        Game.SignInAsGuest();
        Assert.True(Host.RunUntil(Game.LobbyShown, 3000));
        GameSparksServer.Handle("Matchmaking", request => new GSData());
        GameSparksServer.Handle("GetNpcList", request => BattleStartTests.Bots(1));
        EventSystem.Click(BattleStartTests.BattleButton());
        Host.RunFrame();
        GameSparksServer.Push(BattleStartTests.MatchFound(BattleStartTests.Me(1)));
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == BattleScene.Name, 600));
        var player = Start(Rhino, null);

        Place("npc10", player, new Vector3(0f, 0f, 150f));
        var striker = Gun(player, "1x2Missile");
        var button = WeaponButton("1x2Missile");
        var scope = (RectTransform)Canvas().Find("Aim Icon/Sniper Scope");
        Host.RunSeconds(0.5f);
        Press(button.gameObject);
        Host.RunSeconds(0.75f);
        // Half charged: the ring has closed from 80 halfway to 30.
        Assert.True(scope.gameObject.activeSelf);
        Assert.InRange(scope.sizeDelta.x, 50f, 60f);
        Assert.Equal(4, striker.CurrentAmmo);
        Assert.False(WeaponButton("3x1Sniper").IsAvailable);
        Host.RunSeconds(0.8f);
        Assert.Equal(3, striker.CurrentAmmo);
        Host.RunSeconds(1.5f);
        Assert.Equal(2, striker.CurrentAmmo);

        // Released while the target is out of sight (the button unavailable), then the target is back.
        Place("npc10", player, new Vector3(500f, 0f, 0f));
        Host.RunSeconds(0.5f);
        Assert.False(button.IsAvailable);
        Release(button.gameObject);
        Place("npc10", player, new Vector3(0f, 0f, 150f));
        Host.RunSeconds(2f);
        Assert.Equal(2, striker.CurrentAmmo);
        Assert.False(scope.gameObject.activeSelf);
        Assert.True(WeaponButton("3x1Sniper").IsAvailable);
        Assert.Empty(Host.Errors);
    }

    // Self-destruct -------------------------------------------------------------------------

    [Fact]
    public void SelfDestructDamagesTheEnemiesInItsRadiusByDistance()
    {
        BattleStartTests.EnterBattle(BattleStartTests.Bots(2));
        var player = Start(Rhino, null, 2);
        // Beside the player, where its guns do not aim: an enemy at 20, an enemy at 60, a teammate at 15.
        var near = Place("npc10", player, new Vector3(20f, 0f, 0f));
        var far = Place("npc11", player, new Vector3(-60f, 0f, 0f));
        var ally = Place("npc00", player, new Vector3(-15f, 0f, 0f));
        Host.RunFrame();
        var button = Canvas().Find("Destruct Button").gameObject;
        var countdown = Canvas().Find("Destruct Warning/Countdown").gameObject;
        var status = player.GetComponent<SpaceEntityStatus>();
        int hull = Hull(player), nearHull = Hull(near), farHull = Hull(far), allyHull = Hull(ally);

        // Let go early: nothing happens.
        Press(button);
        Host.RunSeconds(1f);
        Assert.True(countdown.activeSelf);
        Release(button);
        Host.RunSeconds(2f);
        Assert.False(countdown.activeSelf || status.IsDead);

        Press(button);
        Host.RunSeconds(2.3f);
        Assert.False(button.activeSelf);
        Host.RunSeconds(2.5f);
        Assert.True(status.IsDead);
        float distance = Vector3.Distance(near.GetComponentInChildren<VehicleDefinition>().transform.position, player.transform.position);
        // The hull takes half the blaster's hit points, less with the distance; its part a
        // quarter, which is more than the vehicle has left.
        Assert.Equal(nearHull - (int)(hull * 0.5f * (1f - distance / 57f)), Hull(near));
        Assert.True(Part(near).IsDead);
        Assert.Equal(farHull, Hull(far));
        Assert.Equal(allyHull, Hull(ally));

        // The Rhino is lost, the Mantis is left: the selection panel opens.
        Host.RunSeconds(6.5f);
        Assert.True(MatchmakingControl.Instance.PlayerMechs[BattleStartTests.PlayerId][Rhino].IsDestroyed);
        Assert.True(SceneKit.Get<GameObject>(MechSelectionControl.Instance, "panelRoot").activeSelf);
        Assert.True(player == null);
        Assert.Empty(Host.Errors);
    }
}
