/*
 * Shows a player's ring progress as a row of UIRing slots. UpdateEarnedRings turns on one slot per
 * targeted ring, then colours the leading slots from player.CollectedRings, using each ring's
 * colour name. AnimateRings loops a pulse across the slots whose IsActive is true. Its sequence is
 * stopped by ResetRings, KillAnimation and OnDestroy.
 */
using DG.Tweening;
using Meldaren.Data;
using System.Collections.Generic;
using UnityEngine;
using Color = UnityEngine.Color;

namespace Meldaren.UI
{
    public class UIRings : MonoBehaviour
    {
        public List<UIRing> Rings;
        Sequence sequence;

        /// <summary>
        /// Hides and deactivates every slot, then stops any running loop, so an update starts from
        /// a blank row.
        /// </summary>
        public void ResetRings()
        {
            foreach(UIRing ring in Rings)
            {
                ring.gameObject.SetActive(false);
                ring.SetInactive();
            }
            KillAnimation();
        }

        public void UpdateEarnedRings(Player player, int targetedRings)
        {
            ResetRings();
            int totalRingsToDisplay = targetedRings;

            // Extra targets beyond the slot count are ignored. For example, 7 targeted rings with
            // 5 slots shows 5.
            for (int ii = 0; ii < totalRingsToDisplay; ii++)
            {
                if (ii >= Rings.Count)
                {
                    break;
                }
                UIRing ring = Rings[ii];
                ring.gameObject.SetActive(true);
                ring.SetInactive();
            }

            // Only collected rings within the target are coloured. For example, 3 collected with a
            // target of 2 colours the first two slots.
            for (int ii = 0; ii < player.CollectedRings.Count; ii++)
            {
                if (ii >= totalRingsToDisplay)
                {
                    break;
                }

                Ring collectedRing = player.CollectedRings[ii];
                UIRing ringToUpdate = Rings[ii];

                Color32 color = GetColorFromString(collectedRing.Color);
                ringToUpdate.SetActive(color);
            }
        }

        /// <summary>
        /// Each pass waits 1s, plays each active ring's Animate sequence with 0.1s gaps, then waits
        /// 1s and restarts forever. If no ring is active, a pass is just a 2s wait.
        /// </summary>
        public void AnimateRings()
        {
            sequence?.Kill();
            sequence = DOTween.Sequence();
            sequence.AppendInterval(1);
            foreach (UIRing ring in Rings)
            {
                if(!ring.IsActive)
                {
                    continue;
                }
                sequence.Append(ring.Animate());
                sequence.AppendInterval(0.1f);
            }
            sequence.AppendInterval(1);
            sequence.SetLoops(-1, LoopType.Restart);
        }

        public void KillAnimation()
        {
            if (sequence != null)
            {
                sequence?.Kill();
            }
        }

        /// <summary>
        /// Matching ignores case. Any unknown name gets a grey of (102, 102, 102).
        /// </summary>
        private Color32 GetColorFromString(string colorName)
        {
            switch (colorName.ToUpperInvariant())
            {
                case "YELLOW":
                    return Constants.COLOR_YELLOW;
                case "ORANGE":
                    return Constants.COLOR_ORANGE;
                case "RED":
                    return Constants.COLOR_RED;
                case "PURPLE":
                    return Constants.COLOR_PURPLE;
                case "BLUE":
                    return Constants.COLOR_BLUE;
                case "GREEN":
                    return Constants.COLOR_GREEN;
                default:
                    return new Color32(102, 102, 102, 255);
            }
        }

        private void OnDestroy()
        {
            sequence?.Kill();
        }
    }
}
