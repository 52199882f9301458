/*
 * Fills a team card from a TeamInfoData: the name, a portrait for each image slot, and a stats
 * block with games played, wins, a podium badge, a coloured background and the win rate. Portraits
 * load asynchronously from the players image cache into their slots. FixLayout rebuilds the stat
 * rows one frame later because their text widths change. The edit button hands the stored team
 * back through OnEditTapped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using Meldaren.Data;
using Meldaren.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UITeamCard : MonoBehaviour, IListCell
    {
        public Action<TeamInfoData> OnEditTapped;

        [SerializeField] private TMP_Text teamName;
        [SerializeField] private List<Image> playerImages;
        [SerializeField] private TMP_Text gamePlayed;
        [SerializeField] private TMP_Text gamesWon;
        [SerializeField] private TMP_Text rateLabel;
        [SerializeField] private GameObject badge1;
        [SerializeField] private GameObject badge2;
        [SerializeField] private GameObject badge3;
        [SerializeField] private Image rateIcon;
        [SerializeField] private Sprite winnerSprite;
        [SerializeField] private Sprite loserSprite;
        [SerializeField] private Image rateBackground;
        [SerializeField] private Color orange;
        [SerializeField] private Color purple;
        [SerializeField] private Color blue;
        [SerializeField] private Color grey;
        [SerializeField] private RectTransform gamePlayedRect;
        [SerializeField] private RectTransform gameWonRect;
        [SerializeField] private RectTransform rateRect;
        [SerializeField] private Sprite noProfilePicture;
        [SerializeField] private Sprite emptySlotSprite;
        [SerializeField] private RectTransform editButtonRect;
        [SerializeField] private CanvasGroup rateCanvasGroup;

        private TeamInfoData teamInfoData;


        public void Init(object data)
        {
            teamInfoData = (TeamInfoData)data;

            teamName.text = teamInfoData.DisplayName;

            LoadPlayerImages();

            PlayerStatsData teamStatsData = teamInfoData.TeamStatsData;
            // Stats show only when present and with at least one game or win. Otherwise the block
            // is made invisible with alpha 0 and a grey background.
            if (teamStatsData != null && (teamStatsData.GamePlayed > 0 || teamStatsData.Wins > 0))
            {
                rateCanvasGroup.alpha = 1;
                gamePlayed.text = teamStatsData.GamePlayed.ToString();
                gamesWon.text = teamStatsData.Wins.ToString();
                // Positions 1, 2 and 3 turn on the matching badge with an orange, purple or blue
                // background. Positions above 3 get the loser icon, and any value outside 1 to 3
                // gets grey.
                badge1.SetActive(teamStatsData.Position == 1);
                badge2.SetActive(teamStatsData.Position == 2);
                badge3.SetActive(teamStatsData.Position == 3);
                rateIcon.sprite = teamStatsData.Position <= 3 ? winnerSprite : loserSprite;
                switch (teamStatsData.Position)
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
                    default:
                        rateBackground.color = grey;
                        break;
                }

                int winRate = 0;
                // The guard skips the division when only wins are recorded, which leaves 0%.
                if(teamStatsData.GamePlayed > 0)
                {
                    // Integer division truncates. For example, 2 wins in 3 games gives 200 / 3 =
                    // 66, shown as "66% " followed by the translated win-rate term.
                    winRate = (int)(teamStatsData.Wins * 100f) / teamStatsData.GamePlayed;
                }
                rateLabel.text = winRate.ToString() + "% " + LocalizationManager.GetTranslation(Constants.WIN_RATE);
            }
            else
            {
                Debug.Log("No stats for team " + teamInfoData.TeamName);
                rateCanvasGroup.alpha = 0;
                rateBackground.color = grey;
            }

            StartCoroutine(FixLayout());
        }

        private void LoadPlayerImages()
        {
            // A null player list counts as zero players, so every slot shows the empty sprite.
            int playersCount = (teamInfoData.TeamPlayers?.Count ?? 0);

            for (int i = 0; i < playerImages.Count; i++)
            {
                // The index is copied because a for variable is shared by all closures, and each
                // image callback must fill the slot it was started for.
                int index = i;

                playerImages[index].gameObject.SetActive(true);
                if (index < playersCount)
                {
                    // The placeholder shows until a loaded sprite arrives, and a null result keeps
                    // it.
                    playerImages[index].sprite = noProfilePicture;
                    string profilePicturePath = teamInfoData.TeamPlayers[index].PlayerData?.ProfilePicturePath;
                    if (!string.IsNullOrEmpty(profilePicturePath))
                    {
                        PlayersModel.PlayersImageCache.LoadPlayerImage(profilePicturePath, (sprite) =>
                        {
                            if (sprite != null)
                            {
                                playerImages[index].sprite = sprite;
                            }
                        });
                    }
                }
                else
                {
                    playerImages[index].sprite = emptySlotSprite;
                }
            }
        }

        public System.Type GetDataType()
        {
            return typeof(TeamInfoData);
        }
        /// <summary>
        /// This waits for the end of the frame so the new texts are measured before the rows are
        /// rebuilt.
        /// </summary>
        private IEnumerator FixLayout()
        {
            yield return new WaitForEndOfFrame();

            LayoutRebuilder.ForceRebuildLayoutImmediate(gamePlayedRect);
            LayoutRebuilder.ForceRebuildLayoutImmediate(gameWonRect);
            LayoutRebuilder.ForceRebuildLayoutImmediate(rateRect);
        }

        public void ButtonEditTapped()
        {
            Debug.Log("ButtonEditTapped called for team: " + (teamInfoData?.TeamName));
            // teamInfoData is null until Init runs, so before then listeners receive null.
            OnEditTapped?.Invoke(teamInfoData);
        }
    }
}
