/*
 * A selectable player card for game setup: it shows a player's name, age, picture and assist
 * count, and lets the user add the player to or remove them from the game, pick a character, and
 * change assists. Taps go through ButtonSelectTapped, ButtonSelectCharacterTapped and the assist
 * buttons. These edit the local playerData and push changes to GameSetupController only while the
 * card is selected. SetState switches the visuals between selected and unselected and starts or
 * stops the looping DOTween prompts. The chosen character is shown as an Addressables instance
 * kept in genius, and it must be released through DestroyGenius.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using I2.Loc;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace Meldaren.UI
{
    /// <summary>
    /// List cell bound to one PlayerData through Init. Its selection state is kept both in
    /// IsSelected and in GameSetupController, and SetSelectedPlayerData brings the card in line
    /// with the controller.
    /// </summary>
    public class UIPlayerCardCell : MonoBehaviour, IListCell
    {
        public PlayersController PlayersController;
        public GameSetupController GameSetupController;
        public GeniusesCatalogue GeniusCatalogue;
        public AudioController AudioController;
        public ApiModel ApiModel;

        public TMP_Text PlayerName;
        public TMP_Text Age;
        public TMP_Text Assist;
        public Image PlayerImage;

        public Image Background;
        public Image SelectButtonImage;
        public RectTransform SelectCheckmark;
        public Color SelectedColour;
        public Color UnSelectedColour;

        public Image CharacterBackground;

        public TMP_Text ButtonText;
        public Color ButtonSelectedColour;
        public Color ButtonUnSelectedColour;

        [Header("Assists Animation")]
        public RectTransform AssistsPanel;
        public TMP_Text AssistsLabel;
        [SerializeField] private TMP_FontAsset normalFontAsset;
        [SerializeField] private TMP_FontAsset glowFontAsset;

        /// <summary>
        /// Local mirror of whether GameSetupController holds this player. The card reads it to
        /// decide between adding and removing, and it gates every UpdatePlayer push.
        /// </summary>
        public bool IsSelected;
        private PlayerData playerData;
        private Tween checkmarkTween;
        private Tween characterTween;
        private Sequence assistsScaleSequence;
        private Tween assistsGlowTween;
        /// <summary>
        /// Instance spawned by SpawnGenius. It is null when no character model is shown and is
        /// released through Addressables in DestroyGenius.
        /// </summary>
        private GameObject genius;

        [SerializeField] private RectTransform geniusRect;
        [SerializeField] private float geniusRootBaseScale;
        [SerializeField] private Sprite noProfilePicture;
        [SerializeField] private AnimationCurve tweenAnimationCurve;
        [SerializeField] private Sprite whiteGenius;
        [SerializeField] private Sprite greyGenius;
        public float AspectRatioFactor = 1f;

        /// <summary>
        /// Only changes visuals and starts or stops animations. It does not touch IsSelected or the
        /// controller, so callers set IsSelected themselves.
        /// </summary>
        public void SetState(bool isSelected)
        {
            if (isSelected)
            {
                this.SelectButtonImage.color = this.SelectedColour;
                this.ButtonText.color = this.ButtonSelectedColour;
                // A running pop is killed and the checkmark reset to zero so that repeated
                // selection restarts the 0.2s grow from nothing.
                if (checkmarkTween != null)
                {
                    checkmarkTween.Kill();
                    this.SelectCheckmark.localScale = Vector3.zero;
                }

                checkmarkTween = this.SelectCheckmark.DOScale(Vector3.one, 0.2f).SetEase(tweenAnimationCurve);
                // Both prompts start here: the character pulse runs only while no character is
                // chosen, and the assists pulse always runs.
                AnimateCharacterActive();
                AnimateAssistsControls();
            }
            else
            {
                this.SelectButtonImage.color = this.UnSelectedColour;
                this.ButtonText.color = this.ButtonUnSelectedColour;
                if (checkmarkTween != null)
                {
                    checkmarkTween.Kill();
                }

                this.SelectCheckmark.localScale = Vector3.zero;
                KillCharacterAnimation();
                KillAssistsAnimation();
            }
        }

        public void ButtonSelectTapped()
        {
            AudioController.PlaySound("Button Tap");

            // The limit of 6 applies only when adding a player; removing is always allowed.
            if (!IsSelected && GameSetupController.SelectedPlayersCounter >= 6)
            {
                var alert = new AlertData
                {
                    TitleTerm = Constants.TERM_WARNING,
                    MessageTerm = Constants.TERM_YOU_CAN_ONLY_ADD_MAX_PLAYERS,
                    ButtonTerms = new List<string> {Constants.TERM_OK}
                };
                ModalView.Instance.ShowAlert(alert, true);
                return;
            }
            
            IsSelected = !IsSelected;
            SetState(IsSelected);

            if (IsSelected)
            {
                // Editor-only shortcut: when QuickCharacterSelect is on, a player selected without
                // a character is given Einstein before being handed to the controller.
                if (ApiModel.QuickCharacterSelect &&
                    playerData.CharacterName == CharacterData.CharacterName.Unselected && Application.isEditor)
                {
                    playerData.CharacterName = CharacterData.CharacterName.Einstein;
                }

                GameSetupController.SelectPlayer(playerData);
            }
            else
            {
                // The chosen character is freed in the controller first so that other cards can
                // pick it again, and the empty-character background is shown again.
                if (playerData.CharacterName != CharacterData.CharacterName.Unselected)
                {
                    CharacterBackground.gameObject.SetActive(true);
                    GameSetupController.UnselectCharacter(playerData.CharacterName);
                    playerData.CharacterName = CharacterData.CharacterName.Unselected;
                }

                DestroyGenius();
                GameSetupController.DeselectPlayer(playerData);
                this.playerData.CharacterName = CharacterData.CharacterName.Unselected;
            }
        }

        private void OnDestroy()
        {
            KillCharacterAnimation();
            KillAssistsAnimation();
            DestroyGenius();
        }

        public void ButtonEditTapped()
        {
            PlayersController.SelectPlayer(playerData);
        }

        public void ButtonIncrementAssistsTapped()
        {
            this.AudioController.PlaySound("Grab item");

            // Any press on an assist button stops the assists prompt and restores the normal
            // fonts.
            KillAssistsAnimation();

            // Assists stay within 0 to 20; a press past either end is ignored, and nothing is
            // pushed to the controller.
            if (playerData.AssistAmount < 20)
            {
                playerData.AssistAmount++;
                this.Assist.text = playerData.AssistAmount.ToString();
                
                UpdateSelectedPlayerData();
            }
        }

        public void ButtonDecrementAssistsTapped()
        {
            this.AudioController.PlaySound("Grab item");

            KillAssistsAnimation();

            if (playerData.AssistAmount > 0)
            {
                playerData.AssistAmount--;
                this.Assist.text = playerData.AssistAmount.ToString();
                
                UpdateSelectedPlayerData();
            }
        }

        public void ButtonSelectCharacterTapped()
        {
            AudioController.PlaySound("Grab item");

            // The limit is checked before the picker opens, because picking a character on an
            // unselected card would also select the player.
            if (!IsSelected && GameSetupController.SelectedPlayersCounter >= 6)
            {
                var alert = new AlertData
                {
                    TitleTerm = Constants.TERM_WARNING,
                    MessageTerm = Constants.TERM_YOU_CAN_ONLY_ADD_MAX_PLAYERS,
                    ButtonTerms = new List<string> {Constants.TERM_OK}
                };
                ModalView.Instance.ShowAlert(alert, true);
                return;
            }

            // The callback runs once the user picks. Any character this card held before is
            // released in the controller first, so one player never reserves two characters.
            ChooseCharacterView.Instance.Show(characterName =>
            {
                if (playerData.CharacterName != CharacterData.CharacterName.Unselected)
                {
                    GameSetupController.UnselectCharacter(playerData.CharacterName);
                }

                AssignCharacter(characterName);
            });
        }

        /// <summary>
        /// Stores the character and, unless it is Unselected, spawns its model, hides the empty
        /// background and stops the pulse. If the card is not yet selected it goes through
        /// ButtonSelectTapped, which selects the player and is subject to the player limit.
        /// </summary>
        private void AssignCharacter(CharacterData.CharacterName characterName)
        {
            this.playerData.CharacterName = characterName;
            Debug.Log(this.playerData.CharacterName);
            if (this.playerData.CharacterName != CharacterData.CharacterName.Unselected)
            {
                SpawnGenius(characterName);
                this.CharacterBackground.gameObject.SetActive(false);
                KillCharacterAnimation();
            }

            if (!IsSelected)
            {
                ButtonSelectTapped();
            }
        }

        /// <summary>
        /// Sets assists without sound, bounds or a controller push; it is used when restoring from
        /// the controller.
        /// </summary>
        private void AssignAssists(int amount)
        {
            this.playerData.AssistAmount = amount;
            this.Assist.text = playerData.AssistAmount.ToString();
        }
        
        /// <summary>
        /// Changes only reach GameSetupController while the player is selected; an unselected card
        /// keeps its edits locally.
        /// </summary>
        private void UpdateSelectedPlayerData()
        {
            if (IsSelected)
            {
                GameSetupController.UpdatePlayer(playerData);
            }
        }

        public void TooltipTapped()
        {
            this.AudioController.PlaySound("Button Tap");

            PopupOverlayView.Instance.ShowTooltip(TooltipConstants.ASSISTS,
                TooltipConstants.ASSIST_TIP);
        }
        /// <summary>
        /// The card is reset to unselected visuals and the picture is hidden before binding, so
        /// nothing from earlier data shows while the new image loads.
        /// </summary>
        public void Init(object data)
        {
            this.SetState(false);
            this.PlayerImage.enabled = false;
            this.playerData = (PlayerData) data;
            this.SetPlayerData();
        }

        public Type GetDataType()
        {
            return typeof(PlayerData);
        }

        private void SpawnGenius(CharacterData.CharacterName Id)
        {
            DestroyGenius();
            // Instantiation is asynchronous, so genius stays null until Completed runs; the
            // instance is parented to geniusRect with local coordinates kept.
            Addressables.InstantiateAsync(GeniusCatalogue.GetGeniusAddressablePath(Id), geniusRect, false, true).Completed += (handle) =>
            {
                genius = handle.Result;
                genius.transform.SetParent(geniusRect);
                genius.transform.localPosition = Vector3.zero;
                // The scale is the catalogue factor × geniusRootBaseScale × AspectRatioFactor; for
                // example 1.2 × 0.5 × 1 gives 0.6, and Ian is further multiplied by 0.9, giving
                // 0.54.
                genius.transform.localScale = (Vector3.one * GeniusCatalogue.GetGeniusScaleFactor(Id) * geniusRootBaseScale * AspectRatioFactor);
                if (Id == CharacterData.CharacterName.Ian)
                {
                    genius.transform.localScale = genius.transform.localScale * 0.9f;
                }
            };
        }
        
        public void DestroyGenius()
        {
            if (genius != null)
            {
                // The instance was created by Addressables.InstantiateAsync, so it is released
                // through Addressables rather than destroyed directly.
                Addressables.ReleaseInstance(genius);
                genius = null;
            }
        }
        private void SetPlayerData()
        {
            this.PlayerName.text = playerData.DisplayName;
            this.Assist.text = playerData.AssistAmount.ToString();
            // The localisation term is the Age enum name with only its first letter upper-case, so
            // a name such as VALUE becomes the term Value.
            var ageName = playerData.Age.ToString().ToLower();
            var ageTerm = char.ToUpper(ageName[0]) + ageName.Substring(1);
            this.Age.text = LocalizationManager.GetTranslation(ageTerm);

            // The picture is loaded through the shared cache callback. When no sprite comes back,
            // the noProfilePicture placeholder is shown, and in both cases the image is enabled
            // only here.
            PlayersModel.PlayersImageCache.LoadPlayerImage(playerData.ProfilePicturePath, sprite =>
            {
                if (sprite != null)
                {
                    this.PlayerImage.sprite = sprite;
                    this.PlayerImage.enabled = true;
                }
                else
                {
                    this.PlayerImage.sprite = noProfilePicture;
                    this.PlayerImage.enabled = true;
                }
            });
            
            SetSelectedPlayerData();
        }

        /// <summary>
        /// The new data replaces the old, but the character and assists chosen on this card are
        /// carried over so that a refresh of player details does not undo setup choices.
        /// </summary>
        public void UpdatePlayerData(PlayerData playerData)
        {
            var characterName = this.playerData.CharacterName;
            var assistsAmount = this.playerData.AssistAmount;
            this.playerData = playerData;
            this.playerData.CharacterName = characterName;
            this.playerData.AssistAmount = assistsAmount;
            
            SetPlayerData();
            UpdateSelectedPlayerData();
        }

        /// <summary>
        /// Restores selection from the controller. IsSelected is set before AssignCharacter so that
        /// it does not go through ButtonSelectTapped, which would toggle the player back out and
        /// count them again.
        /// </summary>
        public void SetSelectedPlayerData()
        {
            var player = GameSetupController.GetSelectedPlayerData(playerData);
             if (player != null)
             {
                 Debug.Log("Update Player Character " + player.CharacterName);
                 IsSelected = true;
                 AssignCharacter(player.CharacterName);
                 AssignAssists(player.AssistAmount);
                 // SetState runs last so that the character pulse sees the restored character and
                 // starts only if none was chosen.
                 SetState(IsSelected);
             }
           
        }

        public void AnimateCharacterActive()
        {
            if (IsSelected && playerData.CharacterName == CharacterData.CharacterName.Unselected)
            {
                if (characterTween != null)
                {
                    KillCharacterAnimation();
                }

                CharacterBackground.sprite = whiteGenius;
                CharacterBackground.color = new Color(1, 1, 1, 0.2f);

                // Alpha starts at 0.2 and yoyos to 1 over 0.9s forever, until
                // KillCharacterAnimation stops it.
                characterTween =
                    CharacterBackground.DOFade(1, 0.9f).SetLoops(-1, LoopType.Yoyo);
            }
        }

        /// <summary>
        /// Besides stopping the pulse, this always puts back the grey sprite at full opacity, even
        /// when no pulse was running.
        /// </summary>
        private void KillCharacterAnimation()
        {
            if (characterTween != null)
            {
                characterTween.Kill();
            }

            CharacterBackground.sprite = greyGenius;
            CharacterBackground.color = new Color(1, 1, 1, 1);
        }

        private void AnimateAssistsControls()
        {
            KillAssistsAnimation();

            if (Assist == null && AssistsLabel == null && AssistsPanel == null)
            {
                return; 
            }

            float duration = 0.3f; 

            if (AssistsPanel != null)
            {
                assistsScaleSequence = DOTween.Sequence();
                // Six yoyo loops of 0.3s make three grow-and-shrink pulses to 1.05 over 1.8s; an
                // even loop count ends the panel back at its start scale.
                assistsScaleSequence.Join(AssistsPanel.DOScale(1.05f, duration)
                    .SetLoops(6, LoopType.Yoyo) 
                    .SetEase(Ease.InOutSine)
                );
                
                assistsScaleSequence.OnComplete(() =>
                {
                    if (AssistsPanel != null)
                    {
                        AssistsPanel.localScale = Vector3.one;
                    }
                });
            }

            if (normalFontAsset != null && glowFontAsset != null)
            {
                bool isGlowing = false;
                
                // Tweens a value from 0 to 1 and back every 0.3s forever. Each time the value
                // crosses 0.5 both texts switch between the normal and glow fonts, so the font
                // flips about every 0.3s.
                assistsGlowTween = DOTween.To(() => isGlowing ? 1f : 0f, x =>
                {
                    bool shouldGlow = x > 0.5f;
                    if (shouldGlow != isGlowing)
                    {
                        isGlowing = shouldGlow;
                        TMP_FontAsset targetFont = isGlowing ? glowFontAsset : normalFontAsset;
                        if (Assist != null)
                        {
                            Assist.font = targetFont;
                        }
                        if (AssistsLabel != null)
                        {
                            AssistsLabel.font = targetFont;
                        }
                    }
                }, 1f, duration)
                    .SetLoops(-1, LoopType.Yoyo)
                    .SetEase(Ease.Linear);
            }
        }

        /// <summary>
        /// Each tween is stopped and the scale or fonts it changes are restored, so a prompt killed
        /// midway leaves no enlarged panel or glowing text.
        /// </summary>
        private void KillAssistsAnimation()
        {
            if (assistsScaleSequence != null)
            {
                assistsScaleSequence.Kill();
                assistsScaleSequence = null;

                if (AssistsPanel != null)
                {
                    AssistsPanel.localScale = Vector3.one;
                }
            }

            if (assistsGlowTween != null)
            {
                assistsGlowTween.Kill();
                assistsGlowTween = null;

                if (normalFontAsset != null)
                {
                    if (Assist != null)
                    {
                        Assist.font = normalFontAsset;
                    }
                    if (AssistsLabel != null)
                    {
                        AssistsLabel.font = normalFontAsset;
                    }
                }
            }
        }
    }
}
