/*
 * Scene controller that runs its BattleTasks one after another. It then links to the behavior tree
 * global variables and feeds them the frame delta and clock each frame. Instance points to the
 * live controller between Awake and OnDestroy.
 */
using UnityEngine;
using System.Collections;
using BehaviorDesigner.Runtime;

namespace DraraVan
{
    public class ExobotBattleControl : MonoBehaviour
    {
        public BattleTask[] Tasks;
        public TeamControl TeamCtrl = new TeamControl();

        public static ExobotBattleControl Instance;

        private SharedFloat BTDeltaTime;
        private SharedFloat BTCurrentTime;
        private bool IsAIVariablesReady;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        private IEnumerator Start()
        {
            int index = 0;
            int taskCount = Tasks.Length;
            var checkInterval = new WaitForSeconds(0.1f);
            if (taskCount > 0)
            {
                // Every 0.1 s the current task is executed and checked; Execute runs only once, so
                // later calls just poll, and a task that never finishes blocks the rest.
                while (index < taskCount)
                {
                    Tasks[index].Execute();
                    if (Tasks[index].IsFinished == true)
                        index++;
                    yield return checkInterval;
                }
            }

            StartCoroutine(GetAIVariables());
        }

        /// <summary>
        /// Retries every 0.1 s by starting a fresh copy of itself and ending this one, until the
        /// DeltaTime global exists; CurrentTime is then read without a check.
        /// </summary>
        private IEnumerator GetAIVariables()
        {
            BTDeltaTime = (SharedFloat)GlobalVariables.Instance.GetVariable("DeltaTime");
            if (BTDeltaTime == null)
            {
                yield return new WaitForSeconds(0.1f);
                StartCoroutine(GetAIVariables());
                Debug.Log("GetAIVariables");
                yield break;
            }
            BTCurrentTime = (SharedFloat)GlobalVariables.Instance.GetVariable("CurrentTime");

            IsAIVariablesReady = true;
        }

        private void Update()
        {
            if (IsAIVariablesReady)
            {
                BTDeltaTime.Value = Time.deltaTime;
                BTCurrentTime.Value = Time.time;
            }
        }
    }
}
