/*
 * Pops a coin into view and spins it endlessly at a random pace, with the same points value on all
 * its labels. Both tweens are killed when the coin is destroyed.
 */
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Meldaren.UI
{
    public class UICoin : MonoBehaviour
    {
        [SerializeField] private RectTransform rect;
        [SerializeField] private List<TMP_Text> points;

        private Tween spin;
        private Tween show;

        /// <summary>
        /// Evaluated on each read, so every axis gets its own value from 0 to 89.
        /// </summary>
        private int randomAngle => Random.Range(0, 90);

        private void Awake()
        {
            // Starts at zero scale so the tween in Start can grow it.
            rect.localScale = Vector3.zero;
        }

        public void SetPointsValue(int points)
        {
            foreach (TMP_Text point in this.points)
            {
                point.text = points.ToString();
            }
        }

        void Start()
        {
            // Grows to full size in 0.2 s, overshooting slightly through OutBack.
            show = rect.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack);

            var randomTime = Random.Range(0.5f, 1.5f);
            // Incremental loops add the same random rotation again each cycle, taking 0.5 to 1.5 s
            // per step; -1 repeats it forever.
            spin = transform.DORotate(new Vector3(randomAngle, randomAngle, randomAngle), randomTime, RotateMode.Fast).SetLoops(-1, LoopType.Incremental).SetEase(Ease.Linear); 
        }
       
        private void OnDestroy()
        {
            if (spin != null)
            {
                spin.Kill();
            }

            if (show != null)
            {
                show.Kill();
            }
        }
    }
}
