/*
 * Receives the network RPCs sent to a mech. The RPCs constants match the method names so senders
 * can refer to them. Start caches the mech's controllers. The RPCs then apply damage, apply status
 * changes (deferred until the mech's status array exists), replay remote fire with lead
 * compensation and a shared random seed, show team-filtered messages and emotes, cast skills, and
 * trigger self-destruct.
 */
using System.Collections;
using System.Text;
using Mech.Data;
using UI.Battle.Presenters;
using UnityEngine;

namespace DraraVan
{
    public class PhotonRPCAdapter : Photon.MonoBehaviour
    {
        public struct RPCs
        {
            public const string ApplyDamage = "ApplyDamage";
            public const string ApplyStatus = "ApplyStatus";
            public const string Fire = "Fire";
            public const string BroadcastMessage = "BroadcastMessage";
            public const string RemoteEmote = "RemoteEmote";
            public const string UpdateRandomSeed = "UpdateRandomSeed";
            public const string CastSkill = "CastSkill";
            public const string SelfDestruct = "SelfDestruct";
        }

        private Transform mechRoot;
        private CombatDamageHandler damageHandler;
        private ExobotGunControl gunControl;
        private ExobotSkillControl skillControl;
        private ExobotAimControl aimControl;
        private MechInfo mechInfo;
        private SpaceEntityStatus status;
        private SelfDestruct selfDestruct;

        private void Start()
        {
            mechRoot = transform;
            damageHandler = GetComponent<CombatDamageHandler>();
            gunControl = mechRoot.Find("Mech Control/Gun").GetComponent<ExobotGunControl>();
            skillControl = transform.transform.Find("Mech Control/Skill").GetComponent<ExobotSkillControl>();
            aimControl = mechRoot.Find("Mech Control/Aim").GetComponent<ExobotAimControl>();
            mechInfo = mechRoot.GetComponent<MechInfo>();
            status = mechRoot.GetComponent<SpaceEntityStatus>();
            selfDestruct = mechRoot.GetComponent<SelfDestruct>();
        }

        private StringBuilder stringBuilder = new StringBuilder();


        [PunRPC]
        public void ApplyDamage(Vector3 hitPos, int viewId, int statusIndex, int damage)
        {
            // The attacker is resolved from its view id and passed to the damage handler with the
            // status index.
            var attackerGameObj = PhotonView.Find(viewId).gameObject;
            damageHandler.ApplyDamage(hitPos, attackerGameObj, damage, statusIndex);
        }

        [PunRPC]
        public void ApplyStatus(int statusIndex, int attackViewId, int deltaValue)
        {
            var attackView = PhotonView.Find(attackViewId);
            var attackInfo = attackView != null ? attackView.GetComponent<MechInfo>() : null;
            // Damage numbers are shown only when the attacking mech is the local main player.
            bool isMainPlayer = attackInfo != null && attackInfo.IsMainPlayer;
            // Status changes arriving before SetupVehicle has filled MechStatus are queued by a
            // coroutine that polls each frame.
            if (mechInfo == null || mechInfo.MechStatus.Length == 0)
            {
                StartCoroutine(DelayApplyStatus(statusIndex, deltaValue, isMainPlayer));
            }
            else
            {
                _ApplyStatus(statusIndex, isMainPlayer, deltaValue);
            }
        }

        private IEnumerator DelayApplyStatus(int statusIndex, int deltaValue, bool isMainPlayer)
        {
            while (mechInfo == null || mechInfo.MechStatus.Length == 0)
            {
                yield return null;
            }

            _ApplyStatus(statusIndex, isMainPlayer, deltaValue);
        }


        private void _ApplyStatus(int statusIndex, bool isMainPlayer, int deltaValue)
        {
            // Out-of-range indices are ignored.
            if (statusIndex < 0 || statusIndex >= mechInfo.MechStatus.Length)
            {
                return;
            }

            // The vehicle's own entry is a SpaceEntityStatus; any other entry counts as an
            // attachment.
            DamageTextGenerator.DamageTarget target = mechInfo.MechStatus[statusIndex] is SpaceEntityStatus
                                                         ? DamageTextGenerator.DamageTarget.Vehicle
                                                         : DamageTextGenerator.DamageTarget.Attachment;

            mechInfo.MechStatus[statusIndex].HitPoint.Value -= deltaValue;

            // Attachment damage is also taken from the vehicle's health only if that leaves it at
            // zero or above. For example, vehicle 50 and delta 30 gives 20, but a delta of 60 is
            // not applied to the vehicle.
            if (target == DamageTextGenerator.DamageTarget.Attachment && status.HitPoint.Value - deltaValue >= 0)
            {
                status.HitPoint.Value -= deltaValue;
            }

            if (isMainPlayer)
            {
                DamageTextGenerator.Instance.Spawn(deltaValue, mechInfo.MechStatus[statusIndex].transform.position, (int)target);
            }
        }


        [PunRPC]
        public void Fire(float deltaTime, EquipSide equippedSide, int gunIndex, Quaternion weaponRotation, Vector3 aimPosition, Vector3 aimVector, 
                         Vector3 cameraForward, Vector3 cameraPosition, Vector3 cameraStartPositionForRaycast, bool isAimOnTarget, int targetViewId, double fireTime, int randomSeed)
        {
            if (aimControl == null)
            {
                return;
            }

            PhotonView targetObj = null;

            // Ids of zero or below mean no target, which clears the forced aim.
            if (targetViewId > 0)
            {
                targetObj = PhotonView.Find(targetViewId);
            }

            if (targetObj != null)
            {
                aimControl.ForceSetTarget(targetObj.transform);
            }
            else
            {
                aimControl.ForceSetTarget(null);
            }

            // On non-owning clients, the aim point is led by the target's velocity times the
            // elapsed network time, scaled by 1.1. For example, a velocity of (10,0,0) and 0.2
            // seconds adds (2.2,0,0).
            if (!photonView.isMine && targetObj != null)
            {
                var rg = targetObj.GetComponent<Rigidbody>();
                if (rg != null)
                {
                    aimPosition += rg.velocity * (float)(PhotonNetwork.time - fireTime) * 1.1f;
                }
            }

            // Seeding Unity's global random with the sender's seed lets the replayed shot draw the
            // same random values.
            Random.InitState(randomSeed);
            gunControl.Aim.Position = aimPosition;
            gunControl.Aim.Vector = aimVector;
            gunControl.Aim.IsOnTarget = isAimOnTarget;
            gunControl.Aim.CameraForward = cameraForward;
            gunControl.Aim.CameraPosition = cameraPosition;
            gunControl.Aim.CameraStartPositionForRaycast = cameraStartPositionForRaycast;
            gunControl.RemoteFire(deltaTime, equippedSide, gunIndex, weaponRotation);
        }

        [PunRPC]
        public void BroadcastMessage(int teamId, string message, BroadcastMessageControl.MessageType messageType)
        {
            if (BroadcastMessageControl.Instance != null)
            {
                // With no local Team property the message is treated as from an ally.
                bool isAlly = true;
                if (PhotonNetwork.player != null)
                {
                    if (PhotonNetwork.player.CustomProperties.ContainsKey("Team"))
                    {
                        isAlly = (int)PhotonNetwork.player.CustomProperties["Team"] == teamId;
                    }
                }

                BroadcastMessageControl.Instance.AddMessage(message, isAlly, messageType);
            }
        }

        [PunRPC]
        public void RemoteEmote(int teamId, string emoteSprite, EmotePanelControl.Channel emoteCategory)
        {
            if (BroadcastMessageControl.Instance != null)
            {
                bool isAlly = true;
                if (PhotonNetwork.player != null)
                {
                    if (PhotonNetwork.player.CustomProperties.ContainsKey("Team"))
                    {
                        isAlly = (int)PhotonNetwork.player.CustomProperties["Team"] == teamId;
                    }
                }

                // All-channel emotes always show; team-channel emotes show only to allies.
                if ((emoteCategory == EmotePanelControl.Channel.All) || (emoteCategory == EmotePanelControl.Channel.Team && isAlly))
                {
                    BroadcastMessageControl.Instance.AddMessage(emoteSprite, isAlly, BroadcastMessageControl.MessageType.Emotion);
                }
            }
        }

        [PunRPC]
        public void UpdateRandomSeed(int seed)
        {
            Random.InitState(seed);
        }

        [PunRPC]
        public void CastSkill(double photonCastSkillTime)
        {
            StartCoroutine(DelayCastSkill(photonCastSkillTime));
        }

        private IEnumerator DelayCastSkill(double photonCastSkillTime)
        {
            if (skillControl == null)
            {
                yield return null;
            }

            skillControl.RemoteCastSkill(photonCastSkillTime);
        }

        [PunRPC]
        public void SelfDestruct(double processTime)
        {
            // Any running skill is stopped and gun and skill controls are disabled before
            // self-destruct starts.
            skillControl.TryStopRunningSkill();

            gunControl.enabled = false;
            skillControl.enabled = false;

            // The time elapsed since the sender's processTime is passed so the sequence can
            // account for network delay.
            selfDestruct.Action(PhotonNetwork.time - processTime);
        }
    }
}
