/*
 * Shows a points count, either set quietly with SetPoints or with a short bounce with
 * UpdatePoints, and toggles the tab's visibility.
 */
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace Meldaren.UI
{
    public class UIPointsTab : MonoBehaviour
    {
        [SerializeField] private TMP_Text pointsLabel;

        public void UpdatePoints(int points)
        {
            this.pointsLabel.text = points.ToString();

            // Two yoyo loops scale the label to 1.15 and back, 0.4s in total.
            this.pointsLabel.DOScale(1.15f, 0.2f).SetLoops(2, LoopType.Yoyo);
        }

        public void SetPoints(int points)
        {
            this.pointsLabel.text = points.ToString();
        }

        public void SetVisibility(bool isVisible)
        {
            gameObject.SetActive(isVisible);
        }
    }
}
