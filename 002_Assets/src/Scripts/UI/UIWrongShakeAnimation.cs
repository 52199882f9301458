/*
 * Shakes the object along local X around a rest position recorded on the first Play; each Play
 * restarts the shake from that position.
 */
using DG.Tweening;
using UnityEngine;

namespace Meldaren.UI
{
    public class UIWrongShakeAnimation : MonoBehaviour
    {
        private const float Duration = 0.07f;
        private const float Intensity = 25.0f;
        private Sequence sequence;
        private float initialPosition;
        private bool isInitialPositionSet;

        public void Play()
        {
            // The rest position is captured only once, so a Play during a running shake does not
            // take a mid-shake X as the new centre.
            if (!isInitialPositionSet)
            {
                initialPosition = transform.localPosition.x;
                isInitialPositionSet = true;
            }

            if (sequence != null)
            {
                sequence.Kill();
            }

            // Snapping back first makes a restarted shake begin from rest.
            SetPosition(initialPosition);
            sequence = DOTween.Sequence();
            // The offsets run +25, -25, 0 and then +15, -15, 0 (25 × 0.6 = 15), taking 0.07, 0.14
            // and 0.07 seconds for each group of three: 0.56 seconds in all.
            sequence.Append(transform.DOLocalMoveX(initialPosition + Intensity, Duration).SetEase(Ease.InOutExpo));
            sequence.Append(transform.DOLocalMoveX(initialPosition - Intensity, Duration * 2).SetEase(Ease.InOutExpo));
            sequence.Append(transform.DOLocalMoveX(initialPosition, Duration).SetEase(Ease.InOutExpo));
            sequence.Append(transform.DOLocalMoveX(initialPosition + Intensity * 0.6f, Duration).SetEase(Ease.Linear));
            sequence.Append(transform.DOLocalMoveX(initialPosition - Intensity * 0.6f, Duration * 2).SetEase(Ease.Linear));
            sequence.Append(transform.DOLocalMoveX(initialPosition, Duration).SetEase(Ease.Linear));
            sequence.Play();
        }

        private void SetPosition(float x)
        {
            Vector3 currentPos = transform.localPosition;
            currentPos.x = x;
            transform.localPosition = currentPos;
        }
    }
}
