/*
 * Holds the two team scores and ends the match. AddScore moves a team toward goalScore, or down
 * toward it when isNegativeMode is on, clamps at the goal and, on reaching it, sends a buffered
 * GameOver RPC after 3 s. GameOver waits for PlayerRecordControl writes to finish, lets the master
 * client send the final result, waits 3 s more and shows Victory or Defeat through
 * BattleEndUIControl. Each frame Update eases the score bars, and once a second it recolours the
 * alive icons. The master client streams both scores to the other clients through
 * OnPhotonSerializeView.
 */
using BehaviorDesigner.Runtime;
using ExitGames.Client.Photon;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Mech.Data;

namespace DraraVan
{
    public class TeamBattleScoreControl : Photon.MonoBehaviour
    {
        public Text Team0ScoreText;
        public Text Team1ScoreText;
        public Image Team0Slider;
        public Image Team1Slider;

        public Color ColorTeammate;
        public Color ColorOppomentTeam;
        [SerializeField]
        private Color aliveColor = Color.white;
        [SerializeField]
        private Color destroyedColor = Color.white;
        [SerializeField]
        private Color oneLeftColor = Color.white;

        [SerializeField]
        private Image[] team0Alives;
        [SerializeField]
        private Image[] team1Alives;

        // 達到該分數，遊戲會結束
        [SerializeField]
        private float goalScore = 2f;
        // false = 往上計分，true = 往下計分
        [SerializeField]
        private bool isNegativeMode = false;

        public static TeamBattleScoreControl Instance;
        public bool IsGameOver { get; private set; }

        /// <summary>
        /// The array is indexed by team number 0 or 1, and both entries are set by SetupStartScore.
        /// </summary>
        private float[] teamScore;
        /// <summary>
        /// In negative mode this is used as the full-bar value.
        /// </summary>
        private float startScore;
        private int playerTeam;
        private int opponentTeam;
        private StringBuilder strBuilder;
        private ExitGames.Client.Photon.Hashtable scoreHashTable;

        // 每達到一秒就更新
        private float aliveVehiclesUpdateTimer;

        private void Awake()
        {
            teamScore = new float[2];
            Instance = this;
        }

        void Start()
        {
            StartCoroutine(SetupTeamIndex());
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        public void SetupGoalScore(float score)
        {
            goalScore = score;
        }

        public void SetupStartScore(float score)
        {
            teamScore[0] = score;
            teamScore[1] = score;
            startScore = score;
        }

        public void AddScore(int team, float score)
        {
            if (IsGameOver)
            {
                return;
            }

            // The new score is clamped at the goal, so the equality check below can end the game.
            // For example, with goal 2 and a score of 1.5, adding 1 gives 2.5, which is capped to
            // 2 and ends the game.
            teamScore[team] += score;

            if (isNegativeMode && teamScore[team] < goalScore)
            {
                teamScore[team] = goalScore;
            }

            if (!isNegativeMode && teamScore[team] > goalScore)
            {
                teamScore[team] = goalScore;
            }

            // Once IsGameOver is set, every later AddScore returns at once, so the RPC is
            // scheduled at most once from here.
            if (teamScore[team] == goalScore)
            {
                IsGameOver = true;
                int winTeam = 0;

                if (!isNegativeMode)
                {
                    winTeam = team;
                }
                else
                {
                    // In negative mode, reaching the goal means losing. For example, if team 0
                    // counts down from 10 to a goal of 0, team 1 wins.
                    winTeam = (team == 0 ? 1 : 0);
                }

                StartCoroutine(DelaySendGameOver(winTeam));
            }
        }

        private IEnumerator DelaySendGameOver(int winTeam)
        {
            yield return new WaitForSeconds(3f);

            // AllBuffered also delivers GameOver to clients that join the room later.
            photonView.RPC("GameOver", PhotonTargets.AllBuffered, winTeam, BattleEndUIControl.ResultType.ZoneControl);
        }

        [PunRPC]
        public IEnumerator GameOver(int winTeam, BattleEndUIControl.ResultType resultType)
        {
            // PUN runs this IEnumerator RPC as a coroutine on each client, so the waits below do
            // not block.
            BattleMain.Instance.CurrentGameState = GameState.End;
            // 等玩家戰鬥紀錄完成
            while (PlayerRecordControl.Instance.IsWritingData)
            {
                yield return null;
            }

            // Send Battle result
            if (PhotonNetwork.isMasterClient)
            {
                SendBattleRequestToServer(ResultUpdateType.Finished);
            }

            // 等Server完成記錄
            yield return new WaitForSeconds(3f);

            // Any winTeam other than the local team, including 99 for a tie from
            // CalculateFinalScore, shows Defeat.
            if (playerTeam == winTeam)
            {
                BattleEndUIControl.Instance.ShowResult(BattleEndUIControl.Result.Victory, resultType);
            }
            else if (winTeam == 99)
            {
                BattleEndUIControl.Instance.ShowResult(BattleEndUIControl.Result.Defeat, resultType);
            }
            else
            {
                BattleEndUIControl.Instance.ShowResult(BattleEndUIControl.Result.Defeat, resultType);
            }
        }

        public void SendBattleRequestToServer(ResultUpdateType updateType)
        {
            // Battle result
            BattleResult battleResult = new BattleResult();

            battleResult.MatchId = MatchmakingControl.Instance.CurrentMatchId;
            // The scores are truncated to int, so 2.7 is reported as 2.
            battleResult.Team0Score = (int)teamScore[0];
            battleResult.Team1Score = (int)teamScore[1];
            battleResult.Team0Mechs = MatchmakingControl.Instance.GetAliveMechCount(0);
            battleResult.Team1Mechs = MatchmakingControl.Instance.GetAliveMechCount(1);

            if (PlayerRecordControl.Instance != null)
            {
                if (updateType == ResultUpdateType.Finished)
                {
                    // Only the Finished report refreshes the records from the room first. Interim
                    // Update reports send the local values.
                    PlayerRecordControl.Instance.UpdatePlayerRecord();
                }

                GameSparksManager.Instance.SendBattleResult(battleResult, PlayerRecordControl.Instance.GetGSFormatRecord(), updateType);
            }
        }

        private IEnumerator SetupTeamIndex()
        {
            // Until the Team property appears, playerTeam and opponentTeam both stay 0.
            while (!PhotonNetwork.player.CustomProperties.ContainsKey("Team"))
            {
                yield return null;
            }

            playerTeam = (int)PhotonNetwork.player.CustomProperties["Team"];
            opponentTeam = playerTeam == 0 ? 1 : 0;
        }

        public void CalculateFinalScore()
        {
            IsGameOver = true;

            int playerTeamScore = (int)teamScore[playerTeam];
            int opponentTeamScore = (int)teamScore[opponentTeam];
            int winTeamIndex = 0;

            // The comparison uses the truncated scores from the local team's side. A tie is
            // encoded as 99.
            if (playerTeamScore > opponentTeamScore)
            {
                winTeamIndex = playerTeam;
            }
            else if (playerTeamScore < opponentTeamScore)
            {
                winTeamIndex = opponentTeam;
            }
            else
            {
                winTeamIndex = 99;
            }

            photonView.RPC("GameOver", PhotonTargets.AllBuffered, winTeamIndex, BattleEndUIControl.ResultType.ZoneControl);
        }

        public void UpdateTeamScore()
        {
            float playerScore = teamScore[playerTeam];
            float opponentScore = teamScore[opponentTeam];
            // Each frame the bars move about 2 times deltaTime of the remaining gap, easing toward
            // the target instead of jumping.
            float lerpRatio = Time.deltaTime * 2;

            if (Team0ScoreText != null)
            {
                // The Team0 UI always shows the local player's team and the Team1 UI the opponent,
                // whatever their team indices are.
                Team0ScoreText.text = playerScore.ToString();
            }

            float tempGoalScore = goalScore;

            // Fix the slider ratio
            if (isNegativeMode)
            {
                // In negative mode the bar is score over starting score. For example, 4 left of 10
                // fills 0.4. In normal mode a score of 1 against a goal of 2 fills 0.5.
                tempGoalScore = startScore;
            }

            float playerScoreRatio = playerScore / tempGoalScore;
            float opponentScoreRatio = opponentScore / tempGoalScore;

            if (Team0Slider != null)
            {
                Team0Slider.fillAmount = Mathf.Lerp(Team0Slider.fillAmount, playerScoreRatio, lerpRatio);
            }

            if (Team1ScoreText != null)
            {
                Team1ScoreText.text = opponentScore.ToString();
            }

            if (Team1Slider != null)
            {
                Team1Slider.fillAmount = Mathf.Lerp(Team1Slider.fillAmount, opponentScoreRatio, lerpRatio);
            }
        }

        private void Update()
        {
            aliveVehiclesUpdateTimer += Time.deltaTime;
            UpdateTeamScore();

            // Alive icons are refreshed once a second rather than every frame.
            if (aliveVehiclesUpdateTimer >= 1f)
            {
                aliveVehiclesUpdateTimer = 0f;
                UpdateAliveVehicles();
            }
        }

        private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (teamScore.Length == 0)
            {
                return;
            }

            if (stream.isWriting)
            {
                // Only the master client writes, so its scores replace the local ones on every
                // other client.
                if (PhotonNetwork.isMasterClient)
                {
                    stream.SendNext(teamScore[0]);
                    stream.SendNext(teamScore[1]);
                }
            }
            else
            {
                // The values are read in the same order they were sent: team 0, then team 1.
                teamScore[0] = (float)stream.ReceiveNext();
                teamScore[1] = (float)stream.ReceiveNext();
            }
        }

        public void UpdateAliveVehicles()
        {
            for (int i = 0; i < 2; i++)
            {
                int[] teammateAlives = MatchmakingControl.Instance.GetAvailablePlayerCount(i);

                // team0Alives always shows the local team and team1Alives the opponent, matching
                // the score UI.
                if (i == playerTeam)
                {
                    UpdateTeammateColor(team0Alives, teammateAlives);
                }
                else
                {
                    UpdateTeammateColor(team1Alives, teammateAlives);
                }
            }
        }

        private void UpdateTeammateColor(Image[] icons, int[] result)
        {
            for (int i = 0; i < result.Length; i++)
            {
                // More than one unit left uses aliveColor, exactly one uses oneLeftColor, and zero
                // or fewer uses destroyedColor. The icons array must be at least as long as
                // result.
                if (result[i] > 0)
                {
                    icons[i].color = result[i] == 1 ? oneLeftColor : aliveColor;
                }
                else
                {
                    icons[i].color = destroyedColor;
                }
            }
        }
    }
}
