/*
 * Shows a seconds count in a TextMeshPro label. Each update compares the count against two
 * thresholds to switch a flashing Animator and a warning color. Counts of a minute or more switch
 * to an m:ss format at a smaller font size.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace Meldaren.UI
{
    public class UIDigitalTimer : MonoBehaviour
    {
        public TMP_Text Timer;

        public Color DefaultColor;
        public Color OutOfTimeColor;

        public int TimeToStartRunningOut = 5;
        public int TimeToStartFlashing = 10;

        Sequence flashAnimation;
        bool isFleshing;

        public float MaxFontSize;
        public float MinFontSize;

        public Animator Animator;

        /// <summary>
        /// The two thresholds are checked independently. With the defaults, 7 turns flashing on (7
        /// &lt;= 10) but keeps the default color (7 &gt; 5). Formatting examples: 75 gives "1:15"
        /// at MinFontSize, 42 gives "42" and 7 gives "07", both at MaxFontSize.
        /// </summary>
        public void UpdateTimer(int number) 
        {
            if (number <= TimeToStartFlashing)
                EnableFlashAnimation();
            else
                DisableFlashAnimation();

            if (number <= TimeToStartRunningOut)
                SetOutOfTimeColor();
            else
                SetDefaultColor();

            if (number >= 60)
            {
                int minutes = number / 60;
                int seconds = number % 60;
                Timer.fontSize = MinFontSize;
                Timer.text = string.Format("{0}:{1:D2}", minutes, seconds);
            }
            else
            {
                Timer.fontSize = MaxFontSize;
                Timer.text = number < 10 ? string.Format("{0:D2}", number) : number.ToString();
            }
        }

        private void SetDefaultColor()
        {
            Timer.color = DefaultColor;
        }

        private void SetOutOfTimeColor()
        {
            Timer.color = OutOfTimeColor;
        }

        private void EnableFlashAnimation()
        {
            Animator.enabled = true;
        }

        /// <summary>
        /// Alpha is set back to 1 so the text is fully visible whatever state the Animator was
        /// stopped in.
        /// </summary>
        public void DisableFlashAnimation()
        {
            Animator.enabled = false;
            Timer.alpha = 1;
        }
    }
}
