/*
 * A draggable answer tile for drag-and-drop questions: the player drags it onto a target, drops it
 * onto another tile to swap places, or taps it. Results are reported through OnAnswerClicked and
 * OnAnswerSwaped, or to the drop target that receives the tile. During a drag the tile stops
 * blocking raycasts so the object under the pointer gets the drop. On release it springs back to
 * prevPosition unless droppedOnSlot has been set by then through OnDropObject or a swap. Unity
 * runs a target's drop handler before the dragged object's end-drag handler, which is what lets
 * that flag be set in time.
 */
using Meldaren.Controllers;
using Meldaren.Data;
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utilities;

namespace Meldaren.UI
{
    public class UIAnswerDrag : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler, IDropHandler
    {
        private AudioController audioController;
        private PhotonController photonController;

        public RectTransform Rect;
        public DragAndDrop dragAndDropData;
        public GameObject Root;
        public Action<UIAnswerDrag> OnAnswerClicked;
        public Action<UIAnswerDrag, UIAnswerDrag> OnAnswerSwaped;
        /// <summary>
        /// Answer text as passed to Init, before orphan handling and the debug suffix.
        /// </summary>
        [HideInInspector] public string name;
        /// <summary>
        /// Position when the current drag began; restored if the drop lands nowhere, and used as
        /// the partner's new spot in a swap.
        /// </summary>
        [HideInInspector] public Vector2 prevPosition;
        [HideInInspector] public int correctDropId = -1;

        [SerializeField] private TMP_Text label;
        [SerializeField] private Animator questionRevealAnimation;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private Image background;
        [SerializeField] private Color defaultColor;
        [SerializeField] private Color correctColor;
        [SerializeField] private Color wrongColor;
        [SerializeField] private CanvasGroup glow;
        [SerializeField] private Canvas localCanvas;
        [SerializeField] private TMP_FontAsset defaultFont;
        [SerializeField] private TMP_FontAsset goviaFont;

        /// <summary>
        /// Set by a swap or OnDropObject during a drag; read at drag end to decide whether to keep
        /// the new position.
        /// </summary>
        private bool droppedOnSlot;
        private bool isSwapEnable;
        private Canvas canvas;
        private Sequence animation;
        private Tween dragTween;

        /// <summary>
        /// True only between an allowed OnBeginDrag and its OnEndDrag, so blocked drags neither
        /// move the tile nor play the drop sound.
        /// </summary>
        private bool isDrag = false;
        public bool isDragDisable = false;

        /// <summary>
        /// dropId is the slot the tile starts in, -1 for none, and index becomes AnswerId. The tile
        /// starts invisible at its default position with the glow off and dragging enabled;
        /// InitAnimation later makes it visible.
        /// </summary>
        public void Init(string name, Canvas canvas, int index, AudioController audioController, bool containsSuperscriptOrSubscript, PhotonController photonController, bool isSwapEnable = false, int dropId = -1)
        {
            this.audioController = audioController;
            this.photonController = photonController;

            this.name = name;
            this.canvas = canvas;
            this.isSwapEnable = isSwapEnable;

            dragAndDropData.Id = dropId;
            dragAndDropData.AnswerId = index;

            SetFont(containsSuperscriptOrSubscript);

            label.text = TextUtils.PreventOrphans(name, label);

            Rect.localScale = Vector3.one; 

            // Debug builds show the one-based index, so index 0 adds " (1)".
            if (Debug.isDebugBuild)
            {
                label.text += " (" + (index + 1).ToString() + ")";
            }

            Rect.anchoredPosition = dragAndDropData.DefaultPosition;

            canvasGroup.alpha = 0;
            background.color = defaultColor;

            localCanvas.overrideSorting = false;

            SetInitState();
        }

        /// <summary>
        /// When it is not this player's turn, the notice is shown and the drag never starts, so
        /// isDrag stays false.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            if (photonController != null && !photonController.IsClickAllowed)
            {
                NotYourTurnView.Instance.Show();
                return;
            }

            if (isDragDisable)
            {
                return;
            }

            audioController.PlaySound("Grab item");
            droppedOnSlot = false;
            isDrag = true;

            prevPosition = Rect.anchoredPosition;
            // With raycasts off, the pointer hits the slot or tile underneath, which then receives
            // OnDrop; overrideSorting draws the tile above its siblings while it is dragged.
            canvasGroup.blocksRaycasts = false;
            localCanvas.overrideSorting = true;

            // The previous scale tween is killed so the grab and release tweens never compete over
            // the scale.
            if (dragTween != null)
            {
                dragTween.Kill();
            }
            dragTween = Rect.DOScale(1.15f, 0.2f);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (isDrag)
            {
                // Pointer delta is in screen pixels, and dividing by the canvas scale factor
                // converts it to anchored units; a 20 px move at scale 2 moves the tile 10 units.
                Rect.anchoredPosition += eventData.delta / canvas.scaleFactor;
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (isDrag)
            {
                audioController.PlaySound("Drop item");
                canvasGroup.blocksRaycasts = true;

                localCanvas.overrideSorting = false;

                // Returns the tile to the spot where this drag began.
                if (!droppedOnSlot)
                {
                    Rect.anchoredPosition = prevPosition;
                }

                if (dragTween != null)
                {
                    dragTween.Kill();
                }
                dragTween = Rect.DOScale(1, 0.2f);

                isDrag = false;
            }
        }

        /// <summary>
        /// Runs on the tile being dropped onto. With swapping on, the dragged tile is marked as
        /// placed and the two tiles exchange places.
        /// </summary>
        public void OnDrop(PointerEventData eventData)
        {
            if (photonController != null && !photonController.IsClickAllowed)
            {
                NotYourTurnView.Instance.Show();
                return;
            }

            if (isDragDisable)
            {
                return;
            }

            localCanvas.overrideSorting = false;

            if (isSwapEnable && eventData.pointerDrag != null)
            {
                UIAnswerDrag swap1 = eventData.pointerDrag.GetComponent<UIAnswerDrag>();

                swap1.droppedOnSlot = true;
                SwapObject(swap1, this);
            }
        }

        /// <summary>
        /// Both ids are read before either changes. The dragged tile takes the target's position,
        /// and the target takes the dragged tile's prevPosition, because the dragged tile's current
        /// position is only the drop point. droppedOnSlot is set again after OnDropObject because
        /// an id of -1 clears it: a tile from slot 2 dropped onto an unplaced tile receives -1, and
        /// OnEndDrag would otherwise pull it back.
        /// </summary>
        private void SwapObject(UIAnswerDrag swap1, UIAnswerDrag swap2)
        {
            var swap1Id = swap1.dragAndDropData.Id;
            var swap2Id = swap2.dragAndDropData.Id;

            swap1.Rect.anchoredPosition = swap2.Rect.anchoredPosition;
            swap2.Rect.anchoredPosition = swap1.prevPosition;

            swap1.OnDropObject(swap2Id);
            swap1.droppedOnSlot = true;
            swap2.OnDropObject(swap1Id);

            OnAnswerSwaped?.Invoke(swap1, swap2);
        }

        /// <summary>
        /// An id of -1 means the tile is in no slot, which also clears droppedOnSlot.
        /// </summary>
        public void OnDropObject(int dropId)
        {
            droppedOnSlot = dropId == -1 ? false : true;
            dragAndDropData.Id = dropId;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (photonController != null && !photonController.IsClickAllowed)
            {
                NotYourTurnView.Instance.Show();
                return;
            }

            if (isDragDisable)
            {
                return;
            }

            // Reset plays the drop sound only when the tile is off its default position; it does
            // not move the tile.
            Reset();
            OnAnswerClicked?.Invoke(this);
        }

        private void Reset()
        {
            if (Rect.anchoredPosition != dragAndDropData.DefaultPosition)
            {
                audioController.PlaySound("Drop item");
            }
        }

        public void DisableRevealAnimator()
        {
            questionRevealAnimation.enabled = false;
        }

        /// <summary>
        /// Turns on the reveal animator, then makes the tile visible 0.2 s later.
        /// </summary>
        public void InitAnimation()
        {
            if (animation != null)
            {
                animation.Kill(false);
            }
            animation = DOTween.Sequence();

            animation.AppendCallback(delegate {
                questionRevealAnimation.enabled = true;
                questionRevealAnimation.Play("AnswerReveal");
            });
            animation.AppendInterval(0.2f);
            animation.AppendCallback(delegate {
                canvasGroup.alpha = 1;
            });
        }

        /// <summary>
        /// A flip effect: the tile turns edge-on in 0.25 s, its colour changes while it cannot be
        /// seen, then it turns back, 0.5 s in all. The sequence is returned so callers can chain it
        /// or wait on it. Each of these animation methods kills the previous one without completing
        /// it.
        /// </summary>
        public Sequence AnimateCorrectAnswer()
        {
            if (animation != null)
            {
                animation.Kill(false);
            }
            animation = DOTween.Sequence();

            animation.Append(Rect.DOLocalRotate(new Vector3(90, 0, 0), 0.25f).SetEase(Ease.Linear));
            animation.AppendCallback(delegate {
                SetCorrectState();
            });
            animation.Append(Rect.DOLocalRotate(Vector3.zero, 0.25f).SetEase(Ease.Linear));

            return animation;
        }

        /// <summary>
        /// The same flip with the wrong colour, followed by the sound and a glow pulse: 0.5 + 0.7 +
        /// 0.2 + 0.7 = 2.1 s.
        /// </summary>
        public Sequence AnimateWrongAnswer()
        {
            if (animation != null)
            {
                animation.Kill(false);
            }
            animation = DOTween.Sequence();

            animation.Append(Rect.DOLocalRotate(new Vector3(90, 0, 0), 0.25f).SetEase(Ease.Linear));
            animation.AppendCallback(delegate {
                SetWrongState();
            });
            animation.Append(Rect.DOLocalRotate(Vector3.zero, 0.25f).SetEase(Ease.Linear));
            animation.AppendCallback(delegate {
                audioController.PlaySound("Ring Wrong Answer");
            });
            animation.Append(glow.DOFade(1, 0.7f));
            animation.AppendInterval(0.2f);
            animation.Append(glow.DOFade(0, 0.7f));

            return animation;
        }

        /// <summary>
        /// A 0.05 s fade out, a change to the correct colour, and a 0.05 s fade in, with no flip.
        /// </summary>
        public Sequence AnimateDisplayCorrectAnswer()
        {
            if (animation != null)
            {
                animation.Kill(false);
            }
            animation = DOTween.Sequence();

            animation.Append(canvasGroup.DOFade(0, 0.05f));
            animation.AppendCallback(delegate {
                background.color = correctColor;

            });
            animation.Append(canvasGroup.DOFade(1, 0.05f));

            return animation;
        }

        private void SetCorrectState()
        {
            background.color = correctColor;
        }

        private void SetWrongState()
        {
            background.color = wrongColor;
        }

        private void SetInitState()
        {
            glow.alpha = 0;
            isDragDisable = false;
        }

        /// <summary>
        /// Blocks drag, drop and tap handling until SetInitState runs again from Init.
        /// </summary>
        public void SetDisableState()
        {
            isDragDisable = true;
        }

        /// <summary>
        /// goviaFont is used for text flagged as containing superscript or subscript.
        /// </summary>
        private void SetFont(bool containsSuperscriptOrSubscript)
        {
            label.font = containsSuperscriptOrSubscript ? goviaFont : defaultFont;
        }

        public void EnableSwapable(bool isEnable)
        {
            isSwapEnable = isEnable;
        }

        /// <summary>
        /// Kills both tweens so nothing keeps animating this tile's components after it is
        /// destroyed.
        /// </summary>
        private void OnDestroy()
        {
            if (dragTween != null)
            {
                dragTween.Kill(false);
            }
            if (animation != null)
            {
                animation.Kill(false);
            }
        }
    }

}
