/*
 * Holds one metrics object per analytics domain, all created in Init, and sets user-level
 * properties derived from game state. Each property setter reduces its input to a string and
 * passes it, with a fixed key, to SetFirebaseProperty. FirebaseReady must follow Init, since it
 * uses RegistrationMetrics.
 */
using Meldaren.Data;
using Meldaren.Models.Analytics;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Meldaren.Models
{
    public class AnalyticsModel : MonoBehaviour, IModel
    {
        // Domain-specific analytics
        public QuestionsMetrics QuestionsMetrics { get; private set; }
        public GameSessionMetrics GameSessionMetrics { get; private set; }
        public ProductMetrics ProductMetrics { get; private set; }
        public RegistrationMetrics RegistrationMetrics { get; private set; }
        public InboxMessagingMetrics InboxMessagingMetrics { get; private set; }
        public TelemetryMetrics TelemetryMetrics { get; private set; }
        public GoldenQuestionMetrics GoldenQuestionMetrics { get; private set; }

        /// <summary>
        /// Each call replaces every metrics object with a fresh instance.
        /// </summary>
        public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
        {
            QuestionsMetrics = new QuestionsMetrics();
            GameSessionMetrics = new GameSessionMetrics();
            ProductMetrics = new ProductMetrics();
            RegistrationMetrics = new RegistrationMetrics();
            InboxMessagingMetrics = new InboxMessagingMetrics();
            TelemetryMetrics = new TelemetryMetrics();
            GoldenQuestionMetrics = new GoldenQuestionMetrics();

            OnInitCompleted?.Invoke(this);
        }

        /// <summary>
        /// Called once analytics is ready to send events
        /// </summary>
        public void FirebaseReady()
        {
            // Send pending app_started event
            RegistrationMetrics.LogAppStarted();
        }

        /// <summary>
        /// Set current registration status
        /// </summary>
        public void SetRegistrationProperty(string status)
        {
            SetFirebaseProperty("registration_status", status);
        }

        /// <summary>
        /// Set current player region
        /// </summary>
        public void SetRegionProperty(string region)
        {
            SetFirebaseProperty("player_region", region);
        }

        /// <summary>
        /// Set if the current user is a development user
        /// </summary>
        public void SetDevelopmentProperty(bool development)
        {
            // Booleans are sent as the lowercase strings true and false, matching the age flags
            // below.
            SetFirebaseProperty("development_user", development ? "true" : "false");
        }

        /// <summary>
        /// Set player age properties for active players
        /// </summary>
        public void SetPlayersProperties(List<PlayerData> playersData)
        {
            // Counts players per age, but only whether each count is above zero is sent: [ADULT,
            // ADULT, JUNIOR] gives adult true, teen false, junior true. Ages outside the three
            // cases are ignored, and an empty list gives the same values as
            // ResetPlayersProperties.
            int adultPlayers = 0;
            int teenPlayers = 0;
            int juniorPlayers = 0;

            foreach (var player in playersData)
            {
                switch (player.Age)
                {
                    case AgeLevel.Age.ADULT:
                        adultPlayers++;
                        break;
                    case AgeLevel.Age.TEEN:
                        teenPlayers++;
                        break;
                    case AgeLevel.Age.JUNIOR:
                        juniorPlayers++;
                        break;
                }
            }

            SetFirebaseProperty("player_adult", adultPlayers > 0 ? "true" : "false");
            SetFirebaseProperty("player_teen", teenPlayers > 0 ? "true" : "false");
            SetFirebaseProperty("player_junior", juniorPlayers > 0 ? "true" : "false");
        }

        /// <summary>
        /// Reset all player age properties to false
        /// </summary>
        public void ResetPlayersProperties()
        {
            // Uses the same three keys as SetPlayersProperties, so clearing them needs no player
            // list.
            SetFirebaseProperty("player_adult", "false");
            SetFirebaseProperty("player_teen", "false");
            SetFirebaseProperty("player_junior", "false");
        }

        /// <summary>
        /// User property hook; currently sends nothing
        /// </summary>
        private void SetFirebaseProperty(string key, string value)
        {
        }

        private void Log(string message)
        {
            Debug.Log($"[Analytics] {message}");
        }

    }
}
