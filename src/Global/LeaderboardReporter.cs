/*
 * Sends the best score, story progress and longest combo to Zapic as events. When a platform user
 * is signed in, it also reports them to leaderboards through Unity's Social API. It reads the top
 * all-time combo score back into MenuManager as the world record. Instance is set in Awake, and
 * the last component to wake replaces any earlier one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.Impl;

namespace Global
{
    public class LeaderboardReporter : MonoBehaviour
    {
        public static LeaderboardReporter Instance;

        [SerializeField]
        private string m_gameCenterGlobalScoreID;
        [SerializeField]
        private string m_gameCenterStoryProgressID;
        [SerializeField]
        private string m_gameCenterLongestComboID;

        [SerializeField]
        private string m_googlePlayGlobalScoreID;
        [SerializeField]
        private string m_googlePlayStoryProgressID;
        [SerializeField]
        private string m_googlePlayLongestComboID;

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Asks only for rank 1 of the all-time global board, so scores[0] is the world record.
        /// Nothing happens if the user is not signed in, the load fails or no scores come back.
        /// </summary>
        public void LoadLongestComboRecord()
        {
            if (Social.localUser.authenticated)
            {
                ILeaderboard combos = Social.CreateLeaderboard();
                combos.id = m_googlePlayLongestComboID;
                combos.timeScope = TimeScope.AllTime;
                combos.userScope = UserScope.Global;
                combos.range = new Range(1, 1);

                combos.LoadScores((bool success) =>
                {
                    if (success)
                    {
                        if (combos.scores != null && combos.scores.Length > 0)
                        {
                            MenuManager.Instance.SetComboWorldRecord((int)combos.scores[0].value);
                        }
                    }
                });
            }
        }

        public void ReportStoryProgress()
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("STAGE_REACHED", PlayerData.MaxComboNails);

            Zapic.SubmitEvent(data);

            if (Social.localUser.authenticated)
            {
                // Story progress is MaxComboNails divided by 9 and rounded. For example, 40 gives
                // 4.44 and is reported as 4, while 41 gives 4.56 and is reported as 5.
                Social.ReportScore(Mathf.RoundToInt(PlayerData.MaxComboNails / 9f), m_googlePlayStoryProgressID, success =>
                {

                });
            }
        }

        public void ReportGlobalScore()
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("SCORE", PlayerData.BestScore);

            Zapic.SubmitEvent(data);

            if (Social.localUser.authenticated)
            {
                Social.ReportScore(PlayerData.BestScore, m_googlePlayGlobalScoreID, success =>
                {

                });
            }
        }

        public void ReportLongestCombo()
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("COMBO_LENGTH", PlayerData.LongestCombo);

            Zapic.SubmitEvent(data);

            if (Social.localUser.authenticated)
            {
                Social.ReportScore(PlayerData.LongestCombo, m_googlePlayLongestComboID, success =>
                {

                });
            }
        }
    }
}
