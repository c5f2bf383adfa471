/*
 * Runs the mech-choice panel for the local player. OpenPanel waits for a delay and for the
 * player's id and mech list to exist, fills the buttons, hides the joystick and skill button, and
 * starts a countdown. The player picks through SelectMech, or the countdown ends and
 * AutoSelectMech picks the first undestroyed mech. Both paths start MechSpawnControl's spawn
 * coroutine and close the panel. A static Instance is set in Awake and cleared in OnDestroy.
 */
using System.Collections;
using Mech.Data;
using UnityEngine;
using UnityEngine.UI;

namespace DraraVan
{
    public class MechSelectionControl : MonoBehaviour
    {
        public static MechSelectionControl Instance;

        [SerializeField]
        private GameObject panelRoot;

        [SerializeField]
        private Image[] countDownSliders;

        [SerializeField]
        private Button[] mechSelectButtons;

        [SerializeField]
        private RawImage[] mechSelectImages;

        [SerializeField]
        private Text[] mechNames;

        [SerializeField]
        private Text[] mechLevels;

        private Coroutine countDownCoroutine;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        public void OpenPanel(int countDown = 10, float delay = 0.0f)
        {
            StartCoroutine(DelayOpenPanel(countDown, delay));
        }

        private IEnumerator DelayOpenPanel(int countDown, float delay)
        {
            yield return new WaitForSeconds(delay);

            // Polled each frame because the id property and the matchmaking mech list arrive
            // separately; InitButtons indexes the list by this id without waiting again.
            while(!PhotonNetwork.player.CustomProperties.ContainsKey("GameSparksPlayerId")
                  || !MatchmakingControl.Instance.PlayerMechs.ContainsKey(PhotonNetwork.player.CustomProperties["GameSparksPlayerId"].ToString()))
            {
                yield return null;               
            }

            InitButtons();

            panelRoot.SetActive(true);

            // Stops a countdown left over from an earlier open so only one runs.
            if(countDownCoroutine != null)
            {
                StopCoroutine(countDownCoroutine);
            }

            var analogJoyStick = GameObject.FindWithTag("Joystick UI").transform.Find("Canvas/Ultimate Joystick Movement/Joystick");
            analogJoyStick.gameObject.SetActive(false);

            var skillButton = GameObject.FindWithTag("Main UI").transform.Find("Canvas/LowerRightButtons/SkillButton");
            skillButton.gameObject.SetActive(false);

            countDownCoroutine = StartCoroutine(StartCountDown(countDown));
        }

        private void InitButtons()
        {
            var id = PhotonNetwork.player.CustomProperties["GameSparksPlayerId"].ToString();

            if(!MatchmakingControl.Instance.PlayerMechs.ContainsKey(id))
            {
                Debug.Log("Invalid Id: " + id);
            }

            var playerMechs = MatchmakingControl.Instance.PlayerMechs[id];

            // Each button starts disabled and is enabled only for a mech that exists and is not
            // destroyed. Destroyed mechs stay shown but greyed and unclickable, and slots past the
            // player's mech count have their image hidden.
            for (int i = 0; i < mechSelectButtons.Length; i++)
            {
                mechSelectButtons[i].interactable = false;

                if(i < playerMechs.Length)
                {
                    if(playerMechs[i].IsDestroyed)
                    {
                        mechNames[i].color = Color.gray;
                        mechSelectImages[i].color = new Color(0.11f, 0.11f, 0.11f, 0.5f);
                    }
                    else
                    {
                        mechNames[i].text = playerMechs[i].Vehicle.Name;
                        mechLevels[i].text = playerMechs[i].Vehicle.Level.ToString();
                        mechSelectButtons[i].interactable = true;
                    }
                }
                else
                {
                    mechSelectImages[i].gameObject.SetActive(false);
                }
            }
        }

        private IEnumerator StartCountDown(int countDown)
        {
            float timepassThrough = 0.0f;
            int sliderCount = countDownSliders.Length;

            // Bars drain from full to empty over countDown seconds: with 10, each fillAmount is
            // 0.75 after 2.5 s.
            while(timepassThrough <= countDown)
            {
                for (int i = 0; i < sliderCount; i++)
                {
                    countDownSliders[i].fillAmount = Mathf.Lerp(1.0f, 0.0f, timepassThrough / countDown);
                }
                timepassThrough += Time.deltaTime;
                yield return null;
            }

            AutoSelectMech();

            if(MatchmakingControl.Instance.IsGameStarted)
            {
                var analogJoyStick = GameObject.FindWithTag("Joystick UI").transform.Find("Canvas/Ultimate Joystick Movement/Joystick");
                analogJoyStick.gameObject.SetActive(true);
            }
           
            panelRoot.SetActive(false);
        }

        public void SelectMech(int index)
        {
            StartCoroutine(MechSpawnControl.Instance.SpawnPlayerMech(index));

            // Stops the countdown so a manual pick does not also trigger AutoSelectMech and a
            // second spawn.
            if(countDownCoroutine != null)
            {
                StopCoroutine(countDownCoroutine);
            }

            // The joystick is shown again only once the game has started; before that it stays
            // hidden.
            if (MatchmakingControl.Instance.IsGameStarted)
            {
                var analogJoyStick = GameObject.FindWithTag("Joystick UI").transform.Find("Canvas/Ultimate Joystick Movement/Joystick");
                analogJoyStick.gameObject.SetActive(true);
            }

            panelRoot.SetActive(false);
        }

        private void AutoSelectMech()
        {
            var id = PhotonNetwork.player.CustomProperties["GameSparksPlayerId"].ToString();
            var playerMechIndex = 0;
            var playerMechs = MatchmakingControl.Instance.PlayerMechs[id];

            // The first mech that is not destroyed wins; if every mech is destroyed, the index
            // stays 0.
            for (int i = 0; i < playerMechs.Length; i++)
            {
                if (!playerMechs[i].IsDestroyed)
                {
                    playerMechIndex = i;
                    break;
                }
            }

            SelectMech(playerMechIndex);
        }
    }
}
