/*
 * Keeps a per-mech table of damage totals by attacker and turns it into the behavior tree's choice
 * of target. AddHatred is called when this mech is hit. It adds the damage to the attacker's
 * entry, restarts a five-second timer and re-evaluates the table. The chosen attacker is written
 * into the tree's CandidateTarget variable and forced onto the aim control, and its total sets the
 * Provoked variable. Update counts the time since the last hit and clears the table once five
 * seconds pass.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace DraraVan
{
    /// <summary>
    /// 如果該 GameObject 沒有裝 BehaviorTree，AddHatred 不會正常作用。
    /// </summary>
    [RequireComponent(typeof(BehaviorTree))]
    public class AITargetHatredControl : MonoBehaviour
    {
        /// <summary>
        /// Hatred per attacking GameObject; repeat hits from the same attacker add to one entry.
        /// </summary>
        private readonly Dictionary<GameObject, int> candidates = new Dictionary<GameObject, int>();
        private BehaviorTree AIControl;
        private SharedTransform CandidateTarget;
        private SharedFloat provoked;
        private ExobotAimControl aimControl;
        /// <summary>
        /// Seconds since the last AddHatred call; it is clamped just above the five-second limit so
        /// it stops growing while idle.
        /// </summary>
        private float timePassthrough;
        /// <summary>
        /// Set once the table has been cleared, so ClearHatred runs once per idle period rather
        /// than every frame.
        /// </summary>
        private bool isClearedHatred;

        private void Awake()
        {
            AIControl = GetComponent<BehaviorTree>();
            // The behavior tree must define CandidateTarget and Provoked with these
            // shared-variable types for the casts and later writes to work.
            CandidateTarget = (SharedTransform) AIControl.GetVariable("CandidateTarget");
            provoked = (SharedFloat) AIControl.GetVariable("Provoked");
            aimControl = transform.Find("Mech Control/Aim").GetComponent<ExobotAimControl>();
        }

        private void Update()
        {
            timePassthrough += Time.deltaTime;
            // Nullify hatred 5 seconds after the last hit.
            // 超過最後受到攻擊時間的時間，清除敵意。
            if (timePassthrough > 5.01f)
            {
                timePassthrough = 5.01f;
            }
            if (!isClearedHatred && timePassthrough > 5)
            {
                ClearHatred();
                isClearedHatred = true;
            }
        }

        /// <summary>
        /// 在 CombatDamageHandler.cs 的 ApplyDamage 方法：
        /// Mech 被打到時，敵意表也會加入發動攻擊的單位。
        /// </summary>
        public void AddHatred(GameObject provoker, int value)
        {
            if (!candidates.ContainsKey(provoker))
            {
                candidates.Add(provoker, value);
            }
            else
            {
                candidates[provoker] += value;
            }
            if (isClearedHatred)
            {
                isClearedHatred = false;
            }
            // Restarting the timer means the table is cleared five seconds after the latest hit,
            // not the first.
            timePassthrough = 0;
            EvaluateHatred();
        }

        private void EvaluateHatred()
        {
            int index = 0;
            GameObject maxHatred = null;
            int maxVal = 0;

            // 假如有兩個單位的敵意差距在 20% 之內，以先遞交的單位優先。
            foreach (KeyValuePair<GameObject, int> candidate in candidates)
            {
                if (index == 0)
                {
                    maxHatred = candidate.Key;
                    maxVal = candidate.Value;
                }
                else
                {
                    // A later entry takes over only if it beats the current leader by more than
                    // 20% of the leader's total. With a leader at 100, an entry of 115 loses and
                    // one of 121 wins.
                    float bufferForFirstScore = maxVal * 0.2f;
                    if (candidate.Value - maxVal > bufferForFirstScore)
                    {
                        maxHatred = candidate.Key;
                        maxVal = candidate.Value;
                    }
                }
                index++;
            }

            // Reached when the table is empty; Unity's == also reports a destroyed GameObject as
            // null.
            if (maxHatred == null)
            {
                CandidateTarget.Value = null;
                aimControl.ForceSetTarget(null);
                return;
            }
            CandidateTarget.Value = maxHatred.transform;
            aimControl.ForceSetTarget(maxHatred.transform);

            // Provoked is 0.5% of the leader's total, capped at 100: a total of 4000 gives 20, and
            // any total above 20000 gives 100.
            float value = maxVal * 0.005f;
            if (value > 100)
            {
                value = 100;
            }
            provoked.Value = value;
        }

        private void ClearHatred()
        {
            CandidateTarget.Value = null;
            candidates.Clear();
        }
    }
}
