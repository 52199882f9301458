/*
 * Colours a question ring from a Ring's colour constant and runs a looping shine sweep with a
 * pulsing glow. RingAnimation resets the shine and glow to their start values before building a
 * new endless sequence, and KillAnimation stops it without resetting anything.
 */
using DG.Tweening;
using Meldaren.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UIQuestionRing : MonoBehaviour
    {
        [SerializeField] private Image ring;
        
        [SerializeField] private Color red;
        [SerializeField] private Color green;
        [SerializeField] private Color yellow;
        [SerializeField] private Color blue;
        [SerializeField] private Color orange;
        [SerializeField] private Color purple;

        [SerializeField] private RectTransform shine;
        [SerializeField] private CanvasGroup glow;

        private Sequence ringSequence;
        
        /// <summary>
        /// Any colour value that matches none of the first five constants, including the purple
        /// one, gets the purple colour.
        /// </summary>
        public void SetColor(Ring ring)
        {
            if (ring.Color == Constants.RING_RED)
            {
                this.ring.color = red;
            }
            else if (ring.Color == Constants.RING_GREEN)
            {
                this.ring.color = green;
            }
            else if (ring.Color == Constants.RING_YELLOW)
            {
                this.ring.color = yellow;
            }
            else if (ring.Color == Constants.RING_BLUE)
            {
                this.ring.color = blue;
            }
            else if (ring.Color == Constants.RING_ORANGE)
            {
                this.ring.color = orange;
            }
            else
            {
                this.ring.color = purple;
            }
        }

        /// <summary>
        /// In the first phase the glow rises to full after a 0.7s delay while the shine sweeps
        /// linearly from x -250 to 0 over 1s. In the second the glow falls back to 0.4 while the
        /// shine continues to 250. A 1s pause follows, and the whole loop repeats forever.
        /// </summary>
        public void RingAnimation()
        {
            Init();
            
            if (ringSequence != null)
            {
                ringSequence.Kill();
            }

            ringSequence = DOTween.Sequence();
            ringSequence.Append(glow.DOFade(1, 0.5f).SetDelay(0.7f));
            ringSequence.Join(shine.DOLocalMoveX(0, 1).SetEase(Ease.Linear));
            ringSequence.Append(glow.DOFade(0.4f, 1));
            ringSequence.Join(shine.DOLocalMoveX(250, 1).SetEase(Ease.Linear));
            ringSequence.AppendInterval(1f);
            ringSequence.SetLoops(-1);
        }

        /// <summary>
        /// These are the start values the sequence expects; the glow's 0.4 matches where the second
        /// phase ends, so loops join without a jump.
        /// </summary>
        private void Init()
        {
            shine.localPosition = new Vector3(-250, 0, 0);
            glow.alpha = 0.4f;
        }

        public void KillAnimation()
        {
            if (ringSequence != null)
            {
                ringSequence.Kill();
            }
        }
    }
}
