/*
 * Runs the pre-battle preparation phase. Start polls until the main UI exists and caches its
 * countdown controls. When executed, the task shows the preparation panel and opens mech
 * selection; the master client also spawns AI. After a 10-second countdown it starts the game
 * timer, marks the game started, lets the master record the start time, enables the joystick and
 * finishes the task.
 */
using System.Collections;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace DraraVan
{
    public class MechPreparation : BattleTask
    {
        private TextCountdownControl gameTimeControl;
        private TextCountdownControl preparationCountDownControl;
        private Transform panel;

        private IEnumerator Start()
        {
            GameObject mainUi = null;

            while ((mainUi = GameObject.FindWithTag("Main UI")) == null)
            {
                yield return null;
            }

            preparationCountDownControl = mainUi.transform.Find("Canvas/MechPreparation").GetComponent<TextCountdownControl>();
            gameTimeControl = mainUi.transform.Find("Canvas/Game Countdown").GetComponent<TextCountdownControl>();
            panel = preparationCountDownControl.transform.GetChild(0);
        }

        /// <summary>
        /// Relies on Start having found the UI first; otherwise panel is still null.
        /// </summary>
        protected override void _Execute()
        {
            panel.gameObject.SetActive(true);
            MechSelectionControl.Instance.OpenPanel(9);

            if (PhotonNetwork.isMasterClient)
            {
                AIControlCenter.Instance.GenerateAI();
            }

            preparationCountDownControl.StartCountdown(10f, () =>
            {
                // When the game clock runs out, only the master client calculates the final score.
                gameTimeControl.StartCountdown(Constants.DefaultGameTime, ()=>
                {
                    if (PhotonNetwork.isMasterClient)
                    {
                        TeamBattleScoreControl.Instance.CalculateFinalScore();
                    }
                });

                MatchmakingControl.Instance.IsGameStarted = true;

                if (PhotonNetwork.isMasterClient)
                {
                    var room = PhotonNetwork.room;
                    var hash = new Hashtable();
                    // Stored as a room property so every client can read the same Photon start
                    // time.
                    hash.Add("BattleStartTime", PhotonNetwork.time);
                    room.SetCustomProperties(hash);
                }

                GameObject.FindWithTag("Joystick UI").transform.Find("Canvas/Ultimate Joystick Movement/Joystick").gameObject.SetActive(true);
                panel.gameObject.SetActive(false);
                IsFinished = true;
            });
        }
    }
}
