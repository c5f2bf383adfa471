/*
 * Applies a hit from this mech's bullets to a target part and reports it to the target's owner.
 * ApplyDamage first fills per-target caches of the components it needs. It then checks that the
 * part index is valid and the part is alive, and records this shooter as a recent attacker. Only
 * the master client applies the damage: directly to the part's hit points when not in a room, or
 * through an ApplyStatus RPC to all clients when networked. It also adds the damage as hatred to
 * the owner's hatred control, if the owner has one.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using UnityEngine;

namespace DraraVan
{
    /// <summary>
    /// 子彈發生碰撞的行為。
    /// </summary>
    public class CombatDamageHandler : MonoBehaviour
    {
        /// <summary>
        /// Keyed by the hit GameObject; the other caches are keyed by the owner that the Status
        /// reports.
        /// </summary>
        private readonly Dictionary<GameObject, Status> targetStatusCache = new Dictionary<GameObject, Status>();
        private readonly Dictionary<GameObject, MechInfo> targetInfoCache = new Dictionary<GameObject, MechInfo>();
        private readonly Dictionary<GameObject, RimColorFXControl> targetRimColorCache = new Dictionary<GameObject, RimColorFXControl>();
        private readonly Dictionary<GameObject, BehaviorTree> targetAICache = new Dictionary<GameObject, BehaviorTree>();
        private readonly Dictionary<GameObject, PhotonView> targetPhotonViewCache = new Dictionary<GameObject, PhotonView>();
        private readonly Dictionary<GameObject, AITargetHatredControl> targetHatredCtrlCache = new Dictionary<GameObject, AITargetHatredControl>();


        private MechInfo mechInfo;
        private Transform targetMechMovementTransform;
        private PhotonView photonView;
        private BehaviorTree AIControl;

        /// <summary>
        /// AIControl is null on a mech without a BehaviorTree; only the networked AttackTarget
        /// reset reads it, and it tests for that.
        /// </summary>
        private void Start()
        {
            mechInfo = GetComponent<MechInfo>();
            photonView = GetComponent<PhotonView>();
            AIControl = GetComponent<BehaviorTree>();
        }

        public void ApplyDamage(Vector3 hitPos, GameObject target, int damage, int statusIndex)
        {
            // Hits on a destroyed or inactive object are dropped.
            if (target == null || !target.activeSelf)
            {
                return;
            }

            // Every hit counts for at least 1: a damage of 0 or -5 becomes 1.
            if (damage <= 0)
            {
                damage = 1;
            }

            // Component lookups happen once per target or owner; later hits read the caches.
            AddComponentsToCache(target);

            // A missing Status is cached as null, so the object is skipped on this hit and on
            // every later one.
            if (targetStatusCache[target] == null)
            {
                return;
            }

            GameObject owner = targetStatusCache[target].Owner;
            // statusIndex picks the part within the owner's MechStatus array; an index past its
            // end is logged and ignored.
            if (statusIndex >= targetInfoCache[owner].MechStatus.Length)
            {
                Debug.LogWarningFormat(
                    "Mech status index is outside bound of MechStatus array. target is AI? {0}, pilot: {1} required index: {2}, status size: {3}",
                    targetInfoCache[owner].IsNPC,
                    target.name,
                    statusIndex,
                    targetInfoCache[owner].MechStatus.Length
                );
                return;
            }
            if (targetInfoCache[owner].MechStatus[statusIndex] == null ||
                statusIndex >= targetInfoCache[owner].MechStatus.Length ||
                targetInfoCache[owner].MechStatus[statusIndex].IsDead)
            {
                return;
            }

            // Show destructible tutorial once.
            // 啟動「打掉配件，降低對手攻擊威力」的遊戲提示。
            if (targetInfoCache[owner].IsMainPlayer && BattleTip.Instance != null && !BattleTip.Instance.IsWatchedTip(BattleTip.TipDefine.AttachmentDestructible))
            {
                BattleTip.Instance.ShowTip(BattleTip.TipDefine.AttachmentDestructible, true);
            }

            if (targetInfoCache[owner] != null)
            {
                // RecentlyHitPlayers keeps the latest hit time per shooter and overwrites the time
                // on repeat hits.
                targetInfoCache[owner].LastHitPlayer = gameObject;
                if (!targetInfoCache[owner].RecentlyHitPlayers.ContainsKey(mechInfo))
                {
                    targetInfoCache[owner].RecentlyHitPlayers.Add(mechInfo, Time.time);
                }
                else
                {
                    targetInfoCache[owner].RecentlyHitPlayers[mechInfo] = Time.time;
                }
            }

            // Non-master clients stop after the attacker bookkeeping; damage and hatred come only
            // from the master.
            if (PhotonNetwork.isMasterClient)
            {
                // Offline, apply the damage locally.
                if (!PhotonNetwork.inRoom)
                {
                    // Offline there is no RPC, so the part's hit points are reduced here and a
                    // damage number is spawned at the hit position.
                    targetInfoCache[owner].MechStatus[statusIndex].HitPoint.Value -= damage;
                    if (DamageTextGenerator.Instance != null)
                    {
                        // Damage text type is Vehicle for a SpaceEntityStatus part and Attachment for
                        // any other part.
                        DamageTextGenerator.DamageTarget damageTarget = targetInfoCache[owner].MechStatus[statusIndex] is SpaceEntityStatus
                                                                            ? DamageTextGenerator.DamageTarget.Vehicle
                                                                            : DamageTextGenerator.DamageTarget.Attachment;
                        DamageTextGenerator.Instance.Spawn(damage, hitPos, (int)damageTarget);
                    }
                }
                else
                {
                    // 尋求受攻擊的機器人執行 ApplyStatus 方法。
                    targetPhotonViewCache[owner].RPC("ApplyStatus", PhotonTargets.All, statusIndex, photonView.viewID, damage);
                    // The damage is credited to this shooter's pilot id in the player records.
                    PlayerRecordControl.Instance.AddDamageDealt(mechInfo.PilotId, damage);
                    // Uses the Status found from the hit object. With 30 hit points and damage 30
                    // the result is 0, so the shooter's own AI drops its AttackTarget.
                    if (AIControl != null && targetStatusCache[target].HitPoint.Value - damage <= 0)
                    {
                        AIControl.SetVariable("AttackTarget", null);
                    }
                }

                // 呼叫 AI 的 AddHatred 方法。
                if (targetHatredCtrlCache.ContainsKey(owner) && targetHatredCtrlCache[owner] != null)
                {
                    // Owners without an AITargetHatredControl are cached as null, so both the key
                    // and the value are checked. The attacker passed is this shooter, and the
                    // hatred added equals the damage.
                    targetHatredCtrlCache[owner].AddHatred(gameObject, damage);
                }
            }
        }

        private void AddComponentsToCache(GameObject target)
        {
            if (target == null)
            {
                return;
            }
            if (!targetStatusCache.ContainsKey(target))
            {
                // GetComponentInParent also searches ancestors, so a hit on a child collider still
                // finds the part's Status.
                targetStatusCache.Add(target, target.GetComponentInParent<Status>());
            }

            // Without a Status or an owner, the owner-keyed caches are left unfilled.
            if (targetStatusCache[target] == null || targetStatusCache[target].Owner == null)
            {
                return;
            }
            GameObject owner = targetStatusCache[target].Owner;

            if (!targetInfoCache.ContainsKey(owner))
            {
                targetInfoCache.Add(owner, owner.GetComponent<MechInfo>());
            }
            if (!targetRimColorCache.ContainsKey(owner))
            {
                targetRimColorCache.Add(owner, owner.GetComponent<RimColorFXControl>());
            }
            if (!targetPhotonViewCache.ContainsKey(owner))
            {
                targetPhotonViewCache.Add(owner, owner.GetComponent<PhotonView>());
            }
            if (!targetAICache.ContainsKey(owner))
            {
                targetAICache.Add(owner, target.GetComponent<BehaviorTree>());
            }
            if (!targetHatredCtrlCache.ContainsKey(owner))
            {
                // Null is stored for owners without the component, so the lookup is not repeated
                // for them.
                targetHatredCtrlCache.Add(owner, owner.GetComponentInParent<AITargetHatredControl>());
            }
        }
    }
}
