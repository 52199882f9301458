/*
 * Shows one player in a team-editing list and lets the user toggle whether that player is picked
 * for the team. Init fills in the name and a localized age label from a PlayerData. It then
 * re-selects the card if the player is already in PlayersModel.CurrentTeam, and finally loads the
 * profile image asynchronously. A tap flips IsSelected, animates the checkmark through SetState
 * and tells PlayersController to pick or unpick the player. A new pick is refused once
 * PlayersModel.PickedPlayers holds four.
 */
using DG.Tweening;
using I2.Loc;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UIEditTeamPlayerCard : MonoBehaviour, IListCell
    {
        [SerializeField]
        private Sprite noProfilePicture;
        [SerializeField]
        private AnimationCurve tweenAnimationCurve;
        public PlayersModel PlayersModel;
        public PlayersController PlayersController;
        public AudioController AudioController;
        public TMP_Text PlayerName;
        public TMP_Text Age;
        public Image PlayerImage;
        public Image SelectButtonImage;
        public RectTransform SelectCheckmark;
        public Color SelectedColour;
        public Color UnSelectedColour;
        public TMP_Text ButtonText;
        public Color ButtonSelectedColour;
        public Color ButtonUnSelectedColour;
        public RectTransform SecectRect;
        public bool IsSelected;
        /// <summary>
        /// Running checkmark scale tween, kept so a later SetState can kill it before starting
        /// another tween or hiding the checkmark.
        /// </summary>
        private DG.Tweening.Tween checkmarkTween;
        private PlayerData playerData;
        private bool hasPlayerPicture;

        public void SetState(bool isSelected)
        {
            if (isSelected == true)
            {
                SelectButtonImage.color = SelectedColour;
                ButtonText.color = ButtonSelectedColour;

                // Killing the previous tween and zeroing the scale makes every selection replay
                // the pop-in from nothing, rather than continuing from a half-grown checkmark.
                if (checkmarkTween != null)
                {
                    checkmarkTween.Kill();
                    SelectCheckmark.localScale = Vector3.zero;
                }

                checkmarkTween = SelectCheckmark.DOScale(Vector3.one, .2f)
                    .SetEase(tweenAnimationCurve);
            }
            else
            {
                SelectButtonImage.color = UnSelectedColour;
                ButtonText.color = ButtonUnSelectedColour;

                if (checkmarkTween != null)
                {
                    checkmarkTween.Kill();
                }

                // Hidden at once with no animation; the kill above stops a pending grow tween from
                // scaling it back up.
                SelectCheckmark.localScale = Vector3.zero;
            }
        }

        public void ButtonSelectTapped()
        {
            // Only a new pick is blocked at four; deselecting still works when the team is full.
            // The early return leaves IsSelected and the controller untouched.
            if (this.PlayersModel.PickedPlayers.Count == 4 && !this.IsSelected)
            {
                var alert = new AlertData
                {
                    TitleTerm = Constants.TERM_WARNING,
                    MessageTerm = Constants.TERM_MAXIMUM_PLAYERS_IN_TEAM,
                    ButtonTerms = new() { Constants.TERM_OK }
                };
                ModalView.Instance.ShowAlert(alert);
                return;
            }

            this.IsSelected = !this.IsSelected;
            this.AudioController.PlaySound("Button Tap");
            this.SetState(this.IsSelected);

            if (this.IsSelected == true)
            {
                PlayersController.PickPlayer(this.playerData);
            }
            else
            {
                PlayersController.UnPickPlayer(this.playerData);
            }
        }

        public void Init(object data)
        {
            // Reset before binding so that selection state from an earlier Init call does not
            // carry over to the new player.
            this.IsSelected = false;
            this.SetState(false);

            this.playerData = (PlayerData)data;
            this.PlayerName.text = this.playerData.DisplayName;
            // Builds a translation term from the Age value: its text is lowercased and then the
            // first letter is capitalized, so a value printing as KID becomes the term Kid.
            string playerTerm = this.playerData.Age.ToString().ToLower();
            string formattedPlayerTerm = char.ToUpper(playerTerm[0]) + playerTerm[1..];
            this.Age.text = LocalizationManager.GetTranslation(formattedPlayerTerm);

            // Selection goes through ButtonSelectTapped, so a player already on the team also
            // plays the tap sound and is passed to PlayersController.PickPlayer. PlayerId is
            // parsed as an int to compare with UserChildId, and int.Parse throws if it is not
            // numeric.
            foreach (var player in this.PlayersModel.CurrentTeam.TeamPlayers)
            {
                if (player.UserChildId == int.Parse(this.playerData.PlayerId))
                {
                    this.ButtonSelectTapped();
                }
            }

            // Forces the selection area's layout to update now, so its size reflects the new texts
            // in this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(this.SecectRect);

            // The callback may arrive later; a null sprite falls back to noProfilePicture.
            PlayersModel.PlayersImageCache.LoadPlayerImage(this.playerData.ProfilePicturePath, (sprite) =>
            {
                if (sprite != null)
                {
                    this.PlayerImage.sprite = sprite;
                }
                else
                {
                    this.PlayerImage.sprite = noProfilePicture;
                }
            });
        }

        public System.Type GetDataType()
        {
            return typeof(PlayerData);
        }
    }
}
