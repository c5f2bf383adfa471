/*
 * Builds a mech's skills from its vehicle data and runs casting and cooldown. SetupSkill adds one
 * MechSkill component per skill entry, and for the main player it also binds the skill button,
 * icon and cooldown label in the main UI. CastSkill sends a buffered "CastSkill" RPC carrying the
 * network time. RemoteCastSkill takes such a time, waits out the rest of the cast delay, casts
 * every idle skill and starts the cooldown coroutine, which clears isCoolDown when done.
 * AutomaticFirearm.Fire calls TryStopRunningSkill before each shot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mech.Data;
using UnityEngine.UI;

namespace DraraVan
{
    public class ExobotSkillControl : MonoBehaviour
    {
        /// <summary>
        /// Skill script names are resolved as types in the DraraVan namespace.
        /// </summary>
        private string strScriptNameFormat = "DraraVan.{0}";

        [SerializeField]
        private Transform mechRoot;

        private MechSkill[] skills;
        private PhotonView photonView;
        private GameObject castButton;
        private Image icon;
        private Image cooldownIcon;

        private float cooldownTime;
        private float timer;
        private bool isCoolDown;
        private bool isMainPlayer;
        private Coroutine cooldownCoroutine;
        private WaitForSeconds waitForSeconds;

        private Text cooldownTimerLabel;
        private Animator buttonAnimator;

        private Dictionary<int, string> timerString = new Dictionary<int, string>();

        public void SetupSkill(PlayerMech mech, bool isMainPlayer)
        {
            if (mech.Vehicle.VehicleSkill == null || mech.Vehicle.VehicleSkill.SkillDatas == null || mech.Vehicle.VehicleSkill.SkillDatas.Length == 0)
            {
                return;
            }

            skills = new MechSkill[mech.Vehicle.VehicleSkill.SkillDatas.Length];
            for (int i = 0; i < skills.Length; ++i)
            {
                // The named type must derive from MechSkill, since the added component is cast to
                // it.
                skills[i] = (MechSkill)mechRoot.gameObject.AddComponent(System.Type.GetType(string.Format(strScriptNameFormat, mech.Vehicle.VehicleSkill.SkillDatas[i].SkillScriptName)));
                skills[i].Setup(mech, mech.Vehicle.VehicleSkill.SkillDatas[i], isMainPlayer);
            }

            this.isMainPlayer = isMainPlayer;
            this.photonView = mechRoot.GetComponent<PhotonView>();

            // Remote mechs get skills but no UI, timer labels or cooldown display.
            if (!this.isMainPlayer)
            {
                return;
            }

            // Precomputes labels for 0.0 to 59.9 seconds in 0.1 steps, keyed by tenths of a
            // second, so the cooldown loop needs no string formatting each frame.
            for (float i = 0; 60f * 10 > i; ++i)
            {
                var count = i / 10f;
                // Add throws on an existing key, so this main-player path can run only once per
                // component.
                timerString.Add((int)i, count.ToString("00.0"));
            }

            this.cooldownTime = mech.Vehicle.VehicleSkill.Cooldown;

            if (this.castButton == null)
            {
                this.castButton = GameObject.FindWithTag("Main UI").transform.Find("Canvas/LowerRightButtons/SkillButton").gameObject;
                this.buttonAnimator = this.castButton.GetComponent<Animator>();
            }

            if (this.cooldownIcon == null)
            {
                this.cooldownIcon = GameObject.FindWithTag("Main UI").transform.Find("Canvas/LowerRightButtons/SkillButton/CooldownIcon").GetComponent<Image>();
            }

            if (this.cooldownTimerLabel == null)
            {
                this.cooldownTimerLabel = this.cooldownIcon.transform.Find("TimerLabel").GetComponent<Text>();
            }

            SetupSkillIcon(mech.Vehicle.VehicleSkill.Icon);

            this.isCoolDown = false;
            this.cooldownIcon.fillAmount = 0f;
            this.timer = 0f;
            // Shows the skill button only after matchmaking reports the game has started.
            StartCoroutine(ActivitySkillButton());
            // A cooldown left running from an earlier setup is stopped so it cannot overwrite the
            // reset UI.
            if (this.cooldownCoroutine != null)
            {
                StopCoroutine(this.cooldownCoroutine);
            }
            
            this.cooldownTimerLabel.text = string.Empty;
        }

        public void SetupSkillIcon(Sprite skillIcon)
        {
            if (this.icon == null)
            {
                this.icon = GameObject.FindWithTag("Main UI").transform.Find("Canvas/LowerRightButtons/SkillButton/SkillIcon").GetComponent<Image>();
            }
            
            this.icon.sprite = skillIcon;
        }

        public void CastSkill()
        {
            if (this.isCoolDown || this.enabled == false)
            {
                return;
            }

            // Buffered via the server, so clients that join later also receive the cast. The
            // network time lets receivers subtract the delivery delay.
            photonView.RPC("CastSkill", PhotonTargets.AllBufferedViaServer, PhotonNetwork.time);
            // Set at once so repeated taps are ignored before the cast comes back.
            this.isCoolDown = true;
        }

        public void RemoteCastSkill(double castTime)
        {
            // Example: with a cast time of 1 second and 0.3 seconds already elapsed, the wait and
            // reduceTime are both 0.7. A buffered cast 2 seconds old waits 0 and passes -1 to the
            // skills unclamped.
            float reduceTime = Constants.CastSkillTime - (float)(PhotonNetwork.time - castTime);
            float waitTime = Mathf.Clamp(reduceTime, 0f, Constants.CastSkillTime);
            this.waitForSeconds = new WaitForSeconds(waitTime);
            StartCoroutine(DelayCastSkill(reduceTime));
        }

        public void TryStopRunningSkill()
        {
            // Null when SetupSkill returned early for a mech without skill data.
            if (this.skills == null)
            {
                return;
            }

            if (!IsUsingSkill())
            {
                return;
            }

            // Once any skill is in use, every skill is asked to stop, not only the active one.
            for (int i = 0; i < this.skills.Length; ++i)
            {
                this.skills[i].TryStopSkill();
            }
        }

        private bool IsUsingSkill()
        {
            for (int i = 0; i < this.skills.Length; ++i)
            {
                if (this.skills[i].IsUsing)
                {
                    return true;
                }
            }

            return false;
        }

        private IEnumerator DelayCastSkill(float reduceTime)
        {
            yield return this.waitForSeconds;
            // Covers a cast that arrives before SetupSkill has created the skills.
            while (this.skills == null)
            {
                yield return null;
            }

            for (int i = 0; i < this.skills.Length; ++i)
            {
                // Skills already in use are skipped rather than recast.
                if (this.skills[i].IsUsing == false)
                {
                    this.skills[i].Cast(reduceTime);
                }
            }

            if (this.isMainPlayer)
            {
                this.buttonAnimator.Play("Reload");
            }

            // Runs on every client, so isCoolDown is also cleared on remote mechs, though only the
            // main player updates the UI.
            Cooldown();
        }

        private void Cooldown()
        {
            this.timer = 0f;
            // The handle is kept so SetupSkill can stop a running cooldown.
            this.cooldownCoroutine = StartCoroutine(CooldownSkill());
        }

        private IEnumerator ActivitySkillButton()
        {
            while (!MatchmakingControl.Instance.IsGameStarted)
            {
                yield return null;
            }

            // The button stays hidden for a mech without skills.
            if (this.skills != null)
            {
                this.castButton.SetActive(true);
            }
        }

        private IEnumerator CooldownSkill()
        {
            // The label is looked up by the tenths of a second left, rounded, so frame times
            // always land on a key (none below 0 on the last frame); a cooldown above 59.9
            // seconds makes the dictionary throw.
            while(this.timer < this.cooldownTime)
            {
                this.timer += Time.deltaTime;
                if (this.isMainPlayer)
                {
                    var time = Mathf.Max(0, Mathf.RoundToInt((this.cooldownTime - this.timer) * 10f));
                    this.cooldownTimerLabel.text = this.timerString[time];
                    // The fill rises from 0 to 1 over the cooldown and is reset to 0 below.
                    this.cooldownIcon.fillAmount = this.timer / this.cooldownTime;
                }
                yield return null;
            }

            if (this.isMainPlayer)
            {
                this.cooldownTimerLabel.text = string.Empty;
                this.cooldownIcon.fillAmount = 0f;
                this.buttonAnimator.Play("SkillLoad");
            }

            this.isCoolDown = false;
            this.cooldownCoroutine = null;
        }
    }
}
