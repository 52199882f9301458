/*
 * Fills a list cell with one PlayerData: name, a profile picture loaded through the shared cache,
 * a localized age and, when stats exist, games played, wins, podium badges and a win rate. A
 * coroutine then rebuilds the four stat rects at the end of the frame and positions the edit
 * button from the age rect's width. The edit button hands the current PlayerData back through
 * OnEditTapped.
 */
using System;
using System.Collections;
using UnityEngine.UI;
using TMPro;
using Meldaren.Data;
using Meldaren.Models;
using UnityEngine;

namespace Meldaren.UI
{
    public class UIPlayerCard : MonoBehaviour, IListCell
    {
        [SerializeField]
        private TMP_Text playerName;
        [SerializeField]
        private Image playerImage;
        [SerializeField]
        private TMP_Text age;
        [SerializeField]
        private TMP_Text gamePlayed;
        [SerializeField]
        private TMP_Text gamesWon;
        [SerializeField]
        private TMP_Text rateLabel;
        [SerializeField]
        private GameObject badge1, badge2, badge3;
        [SerializeField]
        private Image rateIcon;
        [SerializeField]
        private Sprite winnerSprite, loserSprite;
        [SerializeField]
        private Image rateBackground;
        [SerializeField]
        private Color orange, purple, blue, grey;
        private PlayerData playerData;
        [SerializeField]
        private RectTransform ageRect, gamePlayedRect, gameWonRect, rateRect;
        [SerializeField]
        private Sprite noProfilePicture;
        [SerializeField]
        private RectTransform editButtonRect;
        public Action<PlayerData> OnEditTapped;
        [SerializeField]
        private CanvasGroup rateCanvasGroup;

        /// <summary>
        /// Throws InvalidCastException when data is not a PlayerData; GetDataType returns that same
        /// type.
        /// </summary>
        public void Init(object data)
        {
            playerData = (PlayerData)data;
            playerName.text = playerData.DisplayName;
            PlayersModel.PlayersImageCache.LoadPlayerImage(playerData.ProfilePicturePath, new Action<Sprite>(sprite =>
            {
                if (sprite != null)
                {
                    playerImage.sprite = sprite;
                }
                else
                {
                     playerImage.sprite = noProfilePicture;
                }
              
            }));
            // The age value's text is lowercased and its first letter capitalized to form the
            // localization term, so a value printed as ABC looks up Abc.
            string ageText = playerData.Age.ToString().ToLower();
            age.text = I2.Loc.LocalizationManager.GetTranslation(char.ToUpper(ageText[0]) + ageText.Substring(1));
            if (playerData.PlayerStatsData != null)
            {
                rateCanvasGroup.alpha = 1f;
                gamePlayed.text = playerData.PlayerStatsData.GamePlayed.ToString();
                gamesWon.text = playerData.PlayerStatsData.Wins.ToString();
            
                badge1.SetActive(playerData.PlayerStatsData.Position == 1);
                badge2.SetActive(playerData.PlayerStatsData.Position == 2);
                badge3.SetActive(playerData.PlayerStatsData.Position == 3);

                // Any position of 3 or less gets the winner icon. The background colour is set
                // only for positions 1 to 3 and otherwise keeps whatever colour it already had.
                rateIcon.sprite = playerData.PlayerStatsData.Position <= 3 ? winnerSprite : loserSprite;

                switch (playerData.PlayerStatsData.Position)
                {
                    case 1:
                        rateBackground.color = orange;
                        break;
                    case 2:
                        rateBackground.color = purple;
                        break;
                    case 3:
                        rateBackground.color = blue;
                        break;
                }

                int winRate = 0;
                if (playerData.PlayerStatsData.GamePlayed > 0)
                {
                    // Wins are multiplied by 100 and then integer-divided, so the rate is
                    // truncated: 7 wins in 9 games gives 700 / 9 = 77. With zero games the rate
                    // stays 0.
                    winRate = (int)(playerData.PlayerStatsData.Wins * 100f) / playerData.PlayerStatsData.GamePlayed;
                }
            
                rateLabel.text = winRate + "% "
                    + I2.Loc.LocalizationManager.GetTranslation(Constants.WIN_RATE);
            }
            else
            {
                Debug.Log($"No stats for player {playerData.FirstName} {playerData.LastName}");
                // Without stats the rate block is hidden and the background turns grey; the
                // played, won and badge fields are left as they were.
                rateCanvasGroup.alpha = 0f;
                rateBackground.color = grey;
            }
            StartCoroutine(FixLayout());
        }

        public Type GetDataType()
        {
            return typeof(PlayerData);
        }

        private IEnumerator FixLayout()
        {
            yield return new WaitForEndOfFrame();
            LayoutRebuilder.ForceRebuildLayoutImmediate(ageRect);
            LayoutRebuilder.ForceRebuildLayoutImmediate(gamePlayedRect);
            LayoutRebuilder.ForceRebuildLayoutImmediate(gameWonRect);
            LayoutRebuilder.ForceRebuildLayoutImmediate(rateRect);
            // Offsets the edit button by a quarter of what remains of 780 after the age rect's
            // width: an age rect 380 wide gives (780 - 380) / 4 = 100, so x = -100.
            var margin = (780f - ageRect.rect.width) / 4f;
            editButtonRect.anchoredPosition = new Vector2(-margin, editButtonRect.anchoredPosition.y);
        }

        public void ButtonEditTapped()
        {
            OnEditTapped?.Invoke(playerData);
        }
    }
}
