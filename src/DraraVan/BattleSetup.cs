/*
 * Battle task that readies the HUD and scores at match start: Start waits for the Main UI and
 * caches its countdown, then _Execute hides the joystick and skill button, disables the destruct
 * warning's control button, starts the game timer, sets the scores and finishes at once.
 */
using System.Collections;
using UnityEngine;

namespace DraraVan
{
    public class BattleSetup : BattleTask
    {
        private TextCountdownControl gameTimeControl;

        private IEnumerator Start()
        {
            GameObject mainUI = null;

            // Polls once per frame until an object tagged Main UI exists, so the child lookup
            // below never runs on a missing UI.
            while((mainUI = GameObject.FindWithTag("Main UI")) == null)
            {
                yield return null;
            }

            gameTimeControl = mainUI.transform.Find("Canvas/Game Countdown").GetComponent<TextCountdownControl>();
        }

        protected override void _Execute()
        {
            GameObject joyStickUITag = GameObject.FindWithTag("Joystick UI");
            if (joyStickUITag != null)
            {
                joyStickUITag.transform.Find("Canvas/Ultimate Joystick Movement/Joystick").gameObject.SetActive(false);
            }
            GameObject.FindWithTag("Main UI").transform.Find("Canvas/LowerRightButtons/SkillButton").gameObject.SetActive(false);

            GameObject.FindWithTag("Main UI").transform.Find("Canvas/Destruct Warning").GetComponent<DestructWarningControl>().DisableControlButton();
            // Relies on Start having already cached the countdown.
            gameTimeControl.InitCountTimerText(Constants.DefaultGameTime); // 10 mins
            TeamBattleScoreControl.Instance.SetupStartScore(1000);
            TeamBattleScoreControl.Instance.SetupGoalScore(0);

            IsFinished = true;
        }
    }
}
