/*
 * A drop slot for answer tiles that can show a label. When a tile is dropped on it during the
 * player's turn, it passes the tile and itself to OnAnswerDrop listeners, which decide what
 * happens next. Like the tiles, it starts transparent and is revealed by InitAnimation.
 */
using DG.Tweening;
using Meldaren.Controllers;
using Meldaren.Data;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utilities;

namespace Meldaren.UI 
{
    public class UIAnswerDrop : MonoBehaviour, IDropHandler
    {
        private PhotonController photonController;

        public RectTransform RectTransform;
        public DragAndDrop dragAndDrop;
        public Action<UIAnswerDrag, UIAnswerDrop> OnAnswerDrop;

        [SerializeField] private Animator questionRevealAnimation;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private TMP_Text label;
        [SerializeField] private TMP_FontAsset defaultFont;
        [SerializeField] private TMP_FontAsset goviaFont;
        [SerializeField] public bool isDragSwapEnable = false;

        private Sequence animation;

        /// <summary>
        /// The label is set only when a label exists and name is non-empty. Alpha defaults to 0, so
        /// the slot stays hidden until it is revealed or given another value.
        /// </summary>
        public void Init(string name, PhotonController photonController, bool containsSuperscriptOrSubscript, float alpha = 0)
        {
            this.photonController = photonController;

            if (label != null && !string.IsNullOrEmpty(name))
            {
                SetFont(containsSuperscriptOrSubscript);
                label.text = TextUtils.PreventOrphans(name, label);
            }
            canvasGroup.alpha = alpha;
        }

        /// <summary>
        /// drag is null when the dropped object has no UIAnswerDrag, and listeners then receive
        /// null. Unity calls this before the tile's OnEndDrag, so listeners can mark the tile as
        /// placed before it springs back.
        /// </summary>
        public void OnDrop(PointerEventData eventData)
        {
            if (photonController != null && !photonController.IsClickAllowed)
            {
                NotYourTurnView.Instance.Show();
                return;
            }

            if (eventData.pointerDrag != null)
            {
                UIAnswerDrag drag = eventData.pointerDrag.GetComponent<UIAnswerDrag>();
                OnAnswerDrop?.Invoke(drag, this);
            }
        }

        /// <summary>
        /// Starts the reveal animator and sets full alpha 0.2 s later; calling it again restarts
        /// the reveal.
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

        public void DisableRevealAnimator()
        {
            questionRevealAnimation.enabled = false;
        }

        private void SetFont(bool containsSuperscriptOrSubscript)
        {
            label.font = containsSuperscriptOrSubscript ? goviaFont : defaultFont;
        }
    }
}
