/*
 * League table row showing a player's name, wins over games played, correct-answer rate, and one
 * profile picture per slot available. All picture slots are hidden first. Then one slot is shown
 * for each picture and filled asynchronously from the players' image cache.
 */
using System;
using System.Collections.Generic;
using Meldaren.Data;
using Meldaren.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UILeagueTableCell : MonoBehaviour, IListCell
    {
        public Image LeaderImage;
        
        public TMP_Text UserName;

        public List<Image> PlayersPictures;
        
        public List<GameObject> PlayerPictureMasks;

        public TMP_Text GamesWon;

        public TMP_Text CorrectAnswers;

        private PlayerStatsData playerStatsData;
        
        public void Init(object data)
        {
            playerStatsData = (PlayerStatsData)data;
            LeaderImage.enabled = false;
            UserName.text = playerStatsData.UserName;
            // For example, 7 wins in 10 games reads "7 / 10", and a rate of 85 reads "85%".
            GamesWon.text = playerStatsData.Wins + " / " + playerStatsData.GamePlayed;
            CorrectAnswers.text = playerStatsData.CorrectAnswersRate + "%";
            UpdatePlayersImage(playerStatsData);
        }

        private void UpdatePlayersImage(PlayerStatsData playerData)
        {
            // Clears slots left over from a previous Init, so a reused cell shows only this
            // player's pictures.
            ResetProfilePicture();
            // Each picture index needs a matching entry in both PlayersPictures and
            // PlayerPictureMasks.
            for (var i = 0; i < playerData.GetProfilePictures().Count; i++)
            {
                PlayersPictures[i].enabled = true;
                PlayerPictureMasks[i].SetActive(true);
                // Copied so that each callback fills its own slot rather than the loop's final
                // index.
                var index = i;
                PlayersModel.PlayersImageCache.LoadPlayerImage(playerData.GetProfilePictures()[index], (sprite) =>
                {
                    // A null sprite leaves the slot showing its previous sprite.
                    if (sprite != null)
                    {
                        PlayersPictures[index].sprite = sprite;
                    }
                });
            }
        }

        private void ResetProfilePicture()
        {
            foreach (var profilePicture in PlayersPictures)
            {
                profilePicture.enabled = false;
            }

            foreach (var mask in PlayerPictureMasks)
            {
                mask.SetActive(false);
            }
        }

        public Type GetDataType()
        {
            return typeof(PlayerStatsData);
        }
    }
}
