/*
 * Plays the full-screen turn announcement for one player or team. PlayAnimation resets the overlay
 * through Init, fades in a tint, then starts ShowPlayers and ShowTeamAndTitle together, and the
 * title sequence ends by calling HideAnimation. HideAnimation moves the name text onto
 * playerNameTarget, fades the rest, raises OnAnimationCompleted before that move starts, and
 * finally deactivates the GameObject. The sequences share player, playersType and
 * animationsTimeScale, which Init sets, so PlayAnimation must run before the others. OnDisable and
 * KillAnimation stop every stored sequence, so disabling the object mid-run cancels any steps
 * still pending.
 */
using DG.Tweening;
using TMPro;
using Febucci.TextAnimatorForUnity;
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Meldaren.Data;
using Meldaren.Controllers;
using Meldaren.Models;
using SoftMasking;

namespace Meldaren.UI
{
    public class UINewTurnOverlay : MonoBehaviour
    {
        [SerializeField]
        private Vector2 nameRectSizeDelta = new(1816, 243);
        [SerializeField]
        private Image leftLine;
        [SerializeField]
        private List<UIPlayerPicture> players;
        [SerializeField]
        private Image rightLine;
        [SerializeField]
        private TypewriterComponent playerName;
        [SerializeField]
        private TypewriterComponent title;
        [SerializeField]
        private TMP_Text playerNameTxt;
        [SerializeField]
        private TMP_Text titleTxt;
        [SerializeField]
        private RectTransform playerNameRect;
        [SerializeField]
        private RectTransform playerNameTarget;
        [SerializeField]
        private TMP_Text playerNameTargetTxt;
        [SerializeField]
        private ContentSizeFitter playerNameContentSizeFitter;
        [SerializeField]
        private UIArrowsAnimation arrowsAnimation;
        [SerializeField]
        private HorizontalLayoutGroup nameRootLayoutGroup;
        [SerializeField]
        private RectTransform yourTurnRoot;
        [SerializeField]
        private Sprite emptyProfilePicture;
        [SerializeField]
        private CanvasGroup tintCanvasGroup, yourTurnCanvasGroup;
        [SerializeField]
        private List<SoftMask> masks;
        /// <summary>
        /// Raised by HideAnimation right after the line and frame fades are triggered and before
        /// the name finishes moving, so listeners run while the overlay is still active.
        /// </summary>
        public Action OnAnimationCompleted;
        
        private Sequence animation, hideAnimation, showTitleAnimation, showPlayersAnimation;
        /// <summary>
        /// Multiplies most intervals and durations; the 0.2-second tint fade in PlayAnimation is
        /// the one duration left unscaled.
        /// </summary>
        private float animationsTimeScale = 1f;
        private Players.Type playersType;
        private Player player;
        /// <summary>
        /// When true, the name box is fixed and centred in Init, left-aligned and fitted in
        /// ShowTeamAndTitle, and unfitted again for the move in HideAnimation.
        /// </summary>
        public bool TeamType; //set  in editor

        /// <summary>
        /// Stopping the typewriter, masks and tweens here leaves no sequence running, whether the
        /// overlay is deactivated from outside or from the final hide callback.
        /// </summary>
        private void OnDisable()
        {
            title.StopDisappearingText();
            DisableMasks();
            KillAnimation();
        }
        
        public void DisableMasks()
        {
            foreach (var mask in masks)
            {
                mask.enabled = false;
            }
        }

        public void KillAnimation()
        {
            if (animation != null)
            {
                animation.Kill();
            }
            if (hideAnimation != null)
            {
                hideAnimation.Kill();
            }
            if (showTitleAnimation != null)
            {
                showTitleAnimation.Kill();
            }
            if (showPlayersAnimation != null)
            {
                showPlayersAnimation.Kill();
            }
        }

        /// <summary>
        /// Resets lines, canvas groups and text colours to invisible, so each play starts from the
        /// same state even after an interrupted run.
        /// </summary>
        private void Init(Player player, float timeScale, Players.Type playersType)
        {
            this.player = player;
            this.playersType = playersType;
            animationsTimeScale = timeScale;
            //Set initial values
            if (leftLine != null)
            {
                leftLine.fillAmount = 0f;
                leftLine.color = new Color(1f, 1f, 1f, 1f);
            }
            
            if (rightLine != null)
            {
                rightLine.fillAmount = 0f;
                rightLine.color = new Color(1f, 1f, 1f, 1f);
            }
            
            tintCanvasGroup.alpha = 0f;
            yourTurnCanvasGroup.alpha = 0f;
            
            // Name and title start fully transparent; ShowTeamAndTitle makes each one opaque just
            // before its typewriter runs.
            playerNameTxt.color = new Color(1f, 1f, 1f, 0f);
            titleTxt.color = new Color(0.9333333f, 0.4784314f, 0.1921569f, 0f);
            
            if (this.playersType == Players.Type.Individual)
            {
                titleTxt.text = LocalizationManager.GetTranslation(Constants.TERM_ITS_YOUR_TURN_INDIVIDUAL);
            }
            else
            {
                titleTxt.text = LocalizationManager.GetTranslation(Constants.TERM_ITS_YOUR_TURN_TEAM);
            }

            nameRootLayoutGroup.enabled = true;
            // Auto-sizing is turned back on here because HideAnimation switches it off to tween
            // the font size.
            playerNameTxt.enableAutoSizing = true;
            
            if (TeamType)
            {
                playerNameContentSizeFitter.enabled = false;
                playerNameTxt.alignment = TextAlignmentOptions.Center;
                playerNameRect.sizeDelta = nameRectSizeDelta;
            }
            
            arrowsAnimation.Init();
            //plater sprite/image
            playerNameTxt.text = player.Name;
            UpdatePlayersImage(player, timeScale);
            // Rebuilds yourTurnRoot at the end of the frame so its layout reflects the texts just
            // assigned; this is skipped when yourTurnRoot is unassigned.
            StartCoroutine(FixLayout());

            foreach (var mask in masks)
            {
                mask.enabled = true;
            }
        }

        private IEnumerator FixLayout()
        {
            if (yourTurnRoot != null)
            {
                yield return new WaitForEndOfFrame();
                LayoutRebuilder.ForceRebuildLayoutImmediate(yourTurnRoot);
            }
        }

        /// <summary>
        /// Hides and re-inits every picture slot, then activates one slot per entry of
        /// player.ProfilePictures, so players needs at least that many slots. An empty path gets
        /// emptyProfilePicture at once. Other paths load through the shared cache, and a successful
        /// load is also written into player.ProfileSprites at the same index.
        /// </summary>
        private void UpdatePlayersImage(Player player, float timeScale)
        {
            foreach (var playerPicture in players)
            {
                playerPicture.gameObject.SetActive(false);
                playerPicture.Init(timeScale);
            }

            for (int i = 0; i < player.ProfilePictures.Count; i++)
            {
                if (!string.IsNullOrEmpty(player.ProfilePictures[i]))
                {
                    // Copies the loop counter so the load callback, which may run later, uses this
                    // iteration's slot.
                    var index = i;
                    PlayersModel.PlayersImageCache.LoadPlayerImage(player.ProfilePictures[index], sprite =>
                    {
                        if (sprite != null)
                        {
                            players[index].PlayerImage.sprite = sprite;
                            player.ProfileSprites[index] = players[index].PlayerImage.sprite;
                        }
                        else
                        {
                            players[index].PlayerImage.sprite = emptyProfilePicture;
                        }
                    });
                }
                else
                {
                    players[i].PlayerImage.sprite = emptyProfilePicture;
                }
                players[i].gameObject.SetActive(true);
            }
        }

        public void PlayAnimation(Player player, AudioController audioController, Players.Type playersType, float timeScale = 1f)
        {
            Init(player, timeScale, playersType);

            if (animation != null)
            {
                animation.Kill();
            }

            // Timeline: a 0.25*scale delay, then the 0.2-second tint fade, then ShowPlayers and
            // ShowTeamAndTitle start at the same moment. For example, with scale 2 they begin 0.5
            // + 0.2 = 0.7 seconds in.
            animation = DOTween.Sequence();
            animation.AppendInterval(0.25f * animationsTimeScale);
            animation.Append(tintCanvasGroup.DOFade(1f, 0.2f));
            animation.AppendCallback(() => { ShowPlayers(audioController); });
            animation.AppendCallback(() => { ShowTeamAndTitle(() => { HideAnimation(audioController); }, audioController); });
        }
        private void ShowTeamAndTitle(Action onComplete, AudioController audioController)
        {
            // Team mode swaps the fixed centred box set in Init for a left-aligned box sized by
            // the content fitter, before the name is typed.
            if (TeamType)
            {
                playerNameContentSizeFitter.enabled = true;
                playerNameTxt.alignment = TextAlignmentOptions.Left;
            }

            nameRootLayoutGroup.enabled = true;
            if (showTitleAnimation != null)
            {
                showTitleAnimation.Kill();
            }

            showTitleAnimation = DOTween.Sequence();
            // At scale 1 the name appears 1 s after this call, the title at 1.5 s, the arrows at 2
            // s, and onComplete, which starts the hide, fires at 4.5 s.
            showTitleAnimation.AppendInterval(1f * animationsTimeScale);
            showTitleAnimation.AppendCallback(() =>
            {
                playerNameTxt.color = Color.white;
                audioController.PlaySound(Constants.SFX_QUESTION_SELECT_PLAYER_NAME_IN);
                playerName.ShowText(player.Name);
            });
            showTitleAnimation.AppendInterval(0.5f * animationsTimeScale);
            showTitleAnimation.AppendCallback(() =>
            {
                yourTurnCanvasGroup.alpha = 1f;
                titleTxt.color = new Color(0.9333333f, 0.4784314f, 0.1921569f, 1f);
                if (playersType == Players.Type.Individual)
                {
                    title.ShowText(LocalizationManager.GetTranslation(Constants.TERM_ITS_YOUR_TURN_INDIVIDUAL));
                }
                else
                {
                    title.ShowText(LocalizationManager.GetTranslation(Constants.TERM_ITS_YOUR_TURN_TEAM));
                }
            });
            showTitleAnimation.AppendInterval(0.5f * animationsTimeScale);
            showTitleAnimation.AppendCallback(() =>
            {
                // The int argument is 3*scale truncated: 3 at scale 1, 1 at scale 0.5, and 0 below
                // about 0.34.
                arrowsAnimation.Animate((int)(3f * animationsTimeScale), audioController);
            });
            showTitleAnimation.AppendInterval(2.5f * animationsTimeScale);
            showTitleAnimation.AppendCallback(() =>
            {
                onComplete?.Invoke();
            });
        }

        /// <summary>
        /// Fills the left line, then adds a 0.25*scale interval per active picture joined with that
        /// picture's Show tween, and ends by filling the right line. Slots left inactive by
        /// UpdatePlayersImage are skipped, and a null line is left out of the timeline.
        /// </summary>
        private void ShowPlayers(AudioController audioController)
        {
            if (showPlayersAnimation != null)
            {
                showPlayersAnimation.Kill();
            }

            showPlayersAnimation = DOTween.Sequence();
            if (leftLine != null)
            {
                showPlayersAnimation.Append(leftLine.DOFillAmount(1f, 0.3f * animationsTimeScale));
            }
           
            foreach (var player in players)
            {
                if (player.gameObject.activeSelf)
                {
                    showPlayersAnimation.AppendInterval(0.25f * animationsTimeScale);
                    showPlayersAnimation.Join(player.Show(audioController));
                }
            }

            if (rightLine != null)
            {
                showPlayersAnimation.Append(rightLine.DOFillAmount(1f, 0.3f * animationsTimeScale));
            }
        }

        public void HideAnimation(AudioController audioController)
        {
            audioController.PlaySound(Constants.SFX_QUESTION_SELECT_PLAYER_NAME_MOVE);
            if (TeamType)
            {
                playerNameContentSizeFitter.enabled = false;
            }

            // With the layout group off, it no longer positions the name rect while DOMove and
            // DOSizeDelta animate it.
            nameRootLayoutGroup.enabled = false;
            // Reads the size auto-sizing produced and pins it, so the font-size tween starts from
            // the size on screen rather than jumping.
            var fontSize = playerNameTxt.fontSize;
            playerNameTxt.enableAutoSizing = false;
            playerNameTxt.fontSize = fontSize;
            
            if (hideAnimation != null)
            {
                hideAnimation.Kill();
            }

            hideAnimation = DOTween.Sequence();
            hideAnimation.AppendCallback(() =>
            {
                title.StartDisappearingText();
            });
            hideAnimation.AppendInterval(0.3f * animationsTimeScale);
            // These fades are started on their own, outside hideAnimation, so KillAnimation does
            // not stop them.
            hideAnimation.AppendCallback(() =>
            {
                if (leftLine != null)
                {
                    leftLine.DOFade(0f, 0.2f * animationsTimeScale);
                }
            
                if (rightLine != null)
                {
                    rightLine.DOFade(0f, 0.2f * animationsTimeScale);
                }

                for (int i = 0; i < players.Count; i++)
                {
                    if (players[i].gameObject.activeSelf)
                    {
                        players[i].Frame.DOFade(0f, 0.2f * animationsTimeScale);
                    }
                }
            });
            hideAnimation.AppendCallback(() =>
            {
                OnAnimationCompleted?.Invoke();
            });
            // Together these move the name rect to the target's world position, tween its size,
            // font size and colour to match playerNameTarget and playerNameTargetTxt, and fade out
            // the tint, all starting at the same time.
            hideAnimation.Append(playerNameRect.DOMove(playerNameTarget.position, 0.3f * animationsTimeScale));
            hideAnimation.Join(playerNameRect.DOSizeDelta(new Vector2(playerNameTarget.rect.width, playerNameTarget.rect.height), 0.3f * animationsTimeScale));
            hideAnimation.Join(playerNameTxt.DOFontSize(playerNameTargetTxt.fontSize, 0.3f * animationsTimeScale));
            hideAnimation.Join(playerNameTxt.DOColor(playerNameTargetTxt.color, 0.1f * animationsTimeScale));
            hideAnimation.Join(tintCanvasGroup.DOFade(0f, 0.3f * animationsTimeScale));
            for (int i = 0; i < players.Count; i++)
            {
                if (players[i].gameObject.activeSelf)
                {
                    // Each active picture receives i*0.1*scale; at scale 1 that is 0 for the first
                    // slot and 0.2 for the third.
                    hideAnimation.Join(players[i].Move(i * 0.1f * animationsTimeScale));
                }
            }
            hideAnimation.AppendInterval(0.5f * animationsTimeScale);
            hideAnimation.AppendCallback(() =>
            {
                // Deactivating the object triggers OnDisable, which also kills the sequences and
                // disables the masks.
                DisableMasks();
                gameObject.SetActive(false);
            }).OnComplete(KillAnimation);
        }
    }
}
