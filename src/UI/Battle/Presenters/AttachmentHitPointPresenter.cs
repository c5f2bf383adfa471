/*
 * Shows an attachment's hit points and runs its destruction. Awake gives the Status a fresh
 * reactive hit point value and subscribes a static handler that shares the Paramter bundle. Start
 * then waits for an owner so it can cache that owner's PhotonView. OnHitPointChanged clamps
 * negative values, stops any running skill and refreshes the bars. On the first drop to zero it
 * runs the destruction sequence once, with extra kill, control and respawn or game-over handling
 * for a SpaceEntityStatus, and ends with optional splash damage.
 */
using System;
using UnityEngine;
using DraraVan;
using UnityEngine.UI;
using IxsaNia;
using Object = UnityEngine.Object;
using System.Collections;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using Mech.Data;
using NWH.VehiclePhysics;
using SickscoreGames.HUDNavigationSystem;
using System.Text;
using UniRx;
using BattleNotifyType = DraraVan.BattleNotificationControl.NotifyType;
using BroadcastMessageType = DraraVan.BroadcastMessageControl.MessageType;

namespace UI.Battle.Presenters
{
    [RequireComponent(typeof(DraraVan.Status))]
    public class AttachmentHitPointPresenter : MonoBehaviour
    {

        #region ------------------------- 🚩 Fields 🚩 -------------------------

        public Paramter Paramters;

        #endregion ------------------------ 🚩 Fields 🚩 -------------------------

        #region ---------------------- ✨ MonoBehaviour ✨ ----------------------

        void Awake()
        {
            Paramters = new Paramter();
            Paramters.AttachmentStatus = GetComponent<Status>();
            Paramters.DestructedReaction = GetComponent<DeathReaction>();
            // The property is replaced before subscribing so the handler listens to this instance.
            // A UniRx ReactiveProperty emits its current value on subscribe, so the handler runs
            // at once with 5000.
            Paramters.AttachmentStatus.HitPoint = new IntReactiveProperty(5000);
            Paramters.AttachmentStatus.HitPoint.Subscribe((value) => { OnHitPointChanged(value, Paramters); });
        }

        IEnumerator Start()
        {
            // Owner may be assigned after this component starts, so the coroutine polls once per
            // frame until it exists.
            while (Paramters.AttachmentStatus.Owner == null)
                yield return null;

            Paramters.NetworkView = Paramters.AttachmentStatus.Owner.GetComponent<PhotonView>();
        }

        #endregion --------------------- ✨ MonoBehaviour ✨ ----------------------

        #region ------------------------ ✨ Static ✨ ------------------------

        /// <summary>
        /// Sends one KillAssist notification for each recent hitter that is the main player and hit
        /// within the last five seconds; e.g. a hit at time 100 counts at 104 but not at 106.
        /// </summary>
        static void NotifyKillAssist(MechInfo mechInfo)
        {
            foreach (KeyValuePair<MechInfo, float> recentlyHitPlayer in mechInfo.RecentlyHitPlayers)
            {
                if ((Time.time - recentlyHitPlayer.Value) <= 5f)
                    if (recentlyHitPlayer.Key.IsMainPlayer)
                        BattleNotificationControl.Instance.AddNotification(BattleNotifyType.KillAssist);
            }
        }

        static void OnHitPointChanged(int value, Paramter paramters)
        {
            // Writing 0 back notifies subscribers again, so the handler reruns with 0 and reaches
            // the destruction path; the negative pass itself returns early.
            if (value < 0)
            {
                paramters.AttachmentStatus.HitPoint.Value = 0;
                return;
            }
            // Runs on every non-negative change, so any damage interrupts a skill in progress.
            if (paramters.SkillHandler != null)
                paramters.SkillHandler.TryStopRunningSkill();

            if (!paramters.AttachmentStatus.IsDead)
            {
                // Fraction of hit points left, e.g. 1250 of 5000 gives 0.25, fed to the bar, the
                // indicator and the HUD colour; each of these is optional.
                var remainLifeScale = (value / (float)paramters.AttachmentStatus.MaxHitPoint);
                if (paramters.LifeBar != null)
                    paramters.LifeBar.fillAmount = remainLifeScale;

                if (paramters.Indicator != null)
                    paramters.Indicator.LifeBar.SetProgress(remainLifeScale);

                if (paramters.HUD != null)
                    paramters.HUD.SetHUDColor(remainLifeScale);
            }

            // IsDead is set first so this sequence runs once, even if the value is written again
            // during it.
            if (value == 0 && !paramters.AttachmentStatus.IsDead)
            {

                paramters.AttachmentStatus.IsDead = true;
                var mechInfo = paramters.AttachmentStatus.GetComponent<MechInfo>();
                if (paramters.Attachment as WeaponAttachment != null)
                {
                    var firearm = paramters.Attachment.Prefab.GetComponent<Firearm>();
                    firearm.GunState = WeaponState.Destroyed;
                    firearm.StopShoot();
                    firearm.enabled = false;
                    if (firearm.HUDStatusHandler != null)
                        firearm.HUDStatusHandler.SetDestroyed();
                }


                // After the part is detached, enhancements are recalculated for its side and for
                // the vehicle, so the stats no longer include it.
                if (paramters.Mech != null && paramters.Attachment != null)
                {
                    paramters.Mech.DisconnectFromVehicle(paramters.Attachment, false);
                    paramters.Mech.CalculateEnhancements(paramters.Attachment.EquippedSide);
                    paramters.Mech.CalculateVehicleEnhancements();
                }

                // For a SpaceEntityStatus the whole unit is handled: kill credit, shutdown of its
                // controls, and then either a respawn or the end of the match.
                if (paramters.AttachmentStatus as SpaceEntityStatus != null)
                {
                    if (mechInfo.LastHitPlayer != null)
                    {
                        var killerInfo = mechInfo.LastHitPlayer.GetComponent<MechInfo>();
                        // Kill records and the broadcast are made only on the master client, so
                        // each happens once; the message text is the killer's name, then the
                        // victim's.
                        if (PhotonNetwork.isMasterClient)
                        {
                            if (mechInfo.LastHitPlayer != null)
                            {
                                PlayerRecordControl.Instance.AddKill(killerInfo.PilotId);
                                var killMessage = string.Format("{0}[-]{1}",
                                    killerInfo.Data.PlayerName,
                                    mechInfo.Data.PlayerName);
                                paramters.NetworkView.RPC("BroadcastMessage", PhotonTargets.All, killerInfo.Data.Team, killMessage, BroadcastMessageType.Kill);
                            }

                            PlayerRecordControl.Instance.ResetKillStreakCount(mechInfo.Data.PilotData.PilotId);
                        }

                        // Every client checks whether its own player made the kill; if not, it
                        // looks for an assist instead.
                        if (killerInfo.IsMainPlayer)
                            BattleNotificationControl.Instance.AddNotification(BattleNotifyType.EnemyDestroyed);

                        else NotifyKillAssist(mechInfo);
                    }
                    paramters.AttachmentStatus.GetComponent<Targetable>().IsActive = false;
                    var st = paramters.AttachmentStatus.GetComponent<SelfDestruct>();
                    st.Stop();
                    paramters.AttachmentStatus.transform.Find("Mech Control/Gun").GetComponent<ExobotGunControl>().CeaseFire();

                    // Units with a CarControl lose driving control and get an explosion force;
                    // others explode their attachments and switch their animator to the dead
                    // state.
                    var carControl = mechInfo.Definition.GetComponent<CarControl>();
                    if (carControl != null)
                    {
                        var vehicleController = mechInfo.Definition.GetComponent<VehicleController>();
                        if (vehicleController != null)
                            vehicleController.enabled = false;

                        carControl.enabled = false;
                        st.AddExplosionForce(300, 0);
                    }
                    else
                    {
                        st.AddAttachmentsExplosion(300);
                        paramters.AttachmentStatus.GetComponent<AnimatorStateHandler>().SetBool("IsDead", true);
                    }
                    // For the local player the camera drops its target and resets, and the mech's
                    // audio listener is turned off.
                    if (mechInfo.IsMainPlayer)
                    {
                        var mainCamera = Camera.main.GetComponent<CameraController>();
                        mainCamera.SetupTarget(null);
                        mainCamera.ResetCameraMode();
                        mechInfo.Definition.GetComponent<MechArmsSetup>().AudioListener.GetComponent<AudioListener>().enabled = false;
                    }
                    if (mechInfo.IsControlledAI)
                    {
                        mechInfo.GetComponent<UnityEngine.AI.NavMeshAgent>().enabled = false;
                        mechInfo.GetComponent<BehaviorTree>().enabled = false;
                    }


                    // Marks the operated vehicle destroyed, then ANDs the flags of all vehicles;
                    // e.g. three vehicles with two destroyed give false, so a player reselects or
                    // an AI respawns.
                    mechInfo.Data.Mechs[mechInfo.Data.PilotData.OperatingVehicleIndex].IsDestroyed = true;

                    var destroyed = true;
                    for (var i = 0; i < mechInfo.Data.Mechs.Length; i++)
                    {
                        destroyed &= mechInfo.Data.Mechs[i].IsDestroyed;
                    }
                    if (!destroyed)
                    {
                        if (mechInfo.IsMainPlayer)
                            MechSelectionControl.Instance.OpenPanel(10, 3f);

                        else if (mechInfo.IsControlledAI)
                            AIControlCenter.Instance.SpawnRemainAIEntiy(mechInfo.PilotId);
                    }
                    else
                    {
                        // With no vehicles left, the master client ends the match once the whole
                        // team is gone; otherwise a local player only gets the leave button.
                        if (PhotonNetwork.isMasterClient &&
                            BattleEndUIControl.Instance.IsAllTeammatesDestroyed(mechInfo.Data.Team))
                        {
                            // The other team wins: team 0 gives 1, any other team gives 0.
                            var teamIndex = (mechInfo.Data.Team == 0) ? 1 : 0;

                            // AllBuffered keeps the call in the room buffer, so clients that join
                            // later also receive the game over.
                            TeamBattleScoreControl.Instance.photonView.RPC("GameOver",
                                PhotonTargets.AllBuffered,
                                teamIndex,
                                BattleEndUIControl.ResultType.EliminatedEnemies
                                );

                        }
                        else if (mechInfo.IsMainPlayer)
                        {
                            BattleEndUIControl.Instance.DisplayLeaveBattleButton(true);
                        }
                    }
                }
                else
                {
                    // For a single part, self destruction on the reaction is turned off and the
                    // part's object goes to SelfDestruct.DestructAttachment with the owner's
                    // position.
                    paramters.DestructedReaction.SetDestroySelf(false);

                    SelfDestruct.DestructAttachment(
                        paramters.AttachmentStatus.gameObject,
                        300f,
                        paramters.AttachmentStatus.Owner.transform.position);

                }

                paramters.DestructedReaction.Action();

                if (paramters.Attachment == null)
                    return;

                // The cast truncates toward zero, so a value under 1 becomes 0 and no splash
                // damage is sent.
                var explosionDamage = (int)paramters.Attachment.ExplosionDamage;

                // Only the client whose view is mine sends the damage, so each neighbour is hit
                // once rather than once per client.
                if (paramters.NetworkView.isMine && explosionDamage != 0)
                {
                    var surroundAttachments = paramters.Mech.GetSurroundAttachments(paramters.Attachment);
                    var logBuilder = new StringBuilder();
                    for (var i = 0; i < surroundAttachments.Length; ++i)
                    {
                        var status = surroundAttachments[i].Prefab.GetComponent<Status>();
                        paramters.NetworkView.RPC(
                            "ApplyDamage",
                            PhotonTargets.All,
                            surroundAttachments[i].Prefab.transform.position,
                            paramters.NetworkView.viewID,
                            status.Index,
                            explosionDamage
                            );

                        if (ExoDebugLogger.Instance != null)
                        {
                            // The builder is cleared and reused for each neighbour; "(Clone)" is
                            // stripped from the names Unity gives instantiated prefabs.
                            logBuilder.Length = 0;
                            logBuilder.Append(paramters.Attachment.Prefab.name.Replace("(Clone)", ""))
                                .Append(" Make Explosion Damage ").Append(explosionDamage).Append(" To ")
                                .Append(" ").Append(surroundAttachments[i].Prefab.name.Replace("(Clone)", ""));
                            ExoDebugLogger.Instance.AddLog(logBuilder.ToString());
                        }
                    }
                }

            }
        }

        #endregion --------------------- ✨ Static ✨ ------------------------

        #region ------------------------ 🚩 Sub Class 🚩 ------------------------

        /// <summary>
        /// Wrapper use to synchronize information between presenter, domain logic, etc.
        /// </summary>
        public class Paramter
        {
            /// <summary>
            /// This class sets only AttachmentStatus, DestructedReaction and NetworkView; the
            /// handler checks HUD, LifeBar, Indicator and SkillHandler for null before each use.
            /// </summary>
            public Status AttachmentStatus;
            public AttachmentHitpointHUD HUD;
            public DeathReaction DestructedReaction;
            public Image LifeBar;
            public PlayerMech Mech;
            public EquippableAttachment Attachment;
            public PhotonView NetworkView;
            public HUDNavigationElement Indicator;
            public ExobotSkillControl SkillHandler;
        }

        #endregion --------------------- 🚩 Sub Class 🚩 ------------------------

    }
}
