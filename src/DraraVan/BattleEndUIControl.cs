/*
 * Runs the end-of-battle screen. ShowResult is the normal ending: it hides the HUD objects, plays
 * the Victory or Defeat animator state with a message picked by result and end condition, and
 * disconnects from Photon. DisplayLeaveBattleButton is the early-exit path: it marks the game
 * ended, lets the master client push an interim result, freezes the animator and shows the leave
 * button. LeaveBattle then disconnects if still in a room and loads the login scene after a forced
 * quit, or the result scene otherwise.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

namespace DraraVan
{
    public class BattleEndUIControl : MonoBehaviour
    {
        public enum Result { Victory, Defeat, Draw }
        public enum ResultType { EliminatedEnemies, ZoneControl }
        /// <summary>
        /// The second index is (int)Result, so slot 0 holds the Victory text and slot 1 holds the
        /// Defeat text for each end condition.
        /// </summary>
        private Dictionary<ResultType, string[]> resultMessage = new Dictionary<ResultType, string[]>()
        {
            { ResultType.EliminatedEnemies, new string[] { "ENEMY TEAM WAS ELIMINATED", " YOUR TEAM WAS ELIMINATED"} },
            { ResultType.ZoneControl,       new string[] { "YOUR TEAM WON BY ZONE CONTROL", "ENEMY WON BY ZONE CONTROL"} },
        };
        
        public static BattleEndUIControl Instance;

        [SerializeField]
        private GameObject[] mainUI;
        [SerializeField]
        private GameObject leaveBattleButton;
        [SerializeField]
        private GameObject background;
        [SerializeField]
        private Text defeatEarlyLeaveText;
        [SerializeField]
        private Text endConditionText;
        [SerializeField]
        private GameObject loadingScene;

        private Animator animator;
        // 是否為中途斷線退出戰鬥
        private bool isForceQuit;

        private void Awake()
        {
            Instance = this;
            animator = GetComponent<Animator>();
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        /// <summary>
        /// This clears the early-leave text and the force-quit flag, so a result shown after
        /// DisplayLeaveBattleButton leads LeaveBattle to the result scene.
        /// </summary>
        public void ShowResult(Result result, ResultType resultType)
        {
            defeatEarlyLeaveText.gameObject.SetActive(false);
            isForceQuit = false;

            // DisplayLeaveBattleButton disables the animator, so it is turned back on here before
            // a state is played.
            if (!animator.enabled)
            {
                animator.enabled = true;
            }

            background.SetActive(true);
            DisableMainUI();
            
            // Any result other than Victory, including Draw, plays the defeat animation.
            string resultState = "Show Victory";

            if (result != Result.Victory)
            {
                resultState = "Show Defeat";
            }

            endConditionText.text = resultMessage[resultType][(int)result];

            animator.Play(resultState);

            // ShowResult disconnects right away, so a later LeaveBattle finds no room and skips a
            // second disconnect.
            DisconnectFromGameServer();
        }

        private void DisableMainUI()
        {
            for (int i = 0; i < mainUI.Length; i++)
            {
                mainUI[i].SetActive(false);
            }
        }

        public void DisconnectFromGameServer()
        {
            // Both custom-property tables are emptied locally before the client leaves the room
            // and disconnects.
            PhotonNetwork.room.CustomProperties.Clear();
            PhotonNetwork.player.CustomProperties.Clear();

            PhotonNetwork.LeaveRoom(true);
            PhotonNetwork.Disconnect();
        }

        /// <summary>
        /// The GameState.End check lets only the first call through. The state is set before the
        /// result is sent, so re-entrant calls also stop at the check.
        /// </summary>
        public void DisplayLeaveBattleButton(bool isForceQuit = false)
        {
            if (BattleMain.Instance.CurrentGameState == GameState.End)
            {
                return;
            }

            BattleMain.Instance.CurrentGameState = GameState.End;

            // Send Battle result
            if (PhotonNetwork.isMasterClient)
            {
                // Only the master client reports, with an Update result rather than the Finished
                // one that GameOver sends.
                TeamBattleScoreControl.Instance.SendBattleRequestToServer(ResultUpdateType.Update);
            }

            this.isForceQuit = isForceQuit;

            animator.enabled = false;
            background.SetActive(true);
            defeatEarlyLeaveText.gameObject.SetActive(true);
            leaveBattleButton.SetActive(true);
        }

        public void LeaveBattle()
        {
            // The room can already be null if ShowResult has disconnected.
            if (PhotonNetwork.room != null)
            {
                DisconnectFromGameServer();
            }

            loadingScene.SetActive(true);
            StartCoroutine(AsyncLoadScene());
        }

        private IEnumerator AsyncLoadScene()
        {
            // Waiting one frame lets the loading screen activated by LeaveBattle render before the
            // scene load starts.
            yield return null;

            if (isForceQuit)
            {
                SceneManager.LoadSceneAsync("Exobot_Login");
            }
            else
            {
                SceneManager.LoadSceneAsync("Exobot_Combat_Result");
            }
        }

        /// <summary>
        /// Every mech of every pilot on the team is ANDed together, so one surviving mech makes the
        /// result false. A team with no pilots or no mechs counts as destroyed.
        /// </summary>
        public bool IsAllTeammatesDestroyed(int team)
        {
            Pilot[] teammates = MatchmakingControl.Instance.Team[team];
            bool destroyed = true;

            for (int i = 0; i < teammates.Length; i++)
            {
                Mech.Data.PlayerMech[] mechs = MatchmakingControl.Instance.PlayerMechs[teammates[i].PilotId];
                
                for (int j = 0; j < mechs.Length; j++)
                {
                    destroyed &= mechs[j].IsDestroyed;
                }
            }

            return destroyed;
        }
    }
}
