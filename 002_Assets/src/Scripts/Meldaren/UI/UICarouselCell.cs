/*
 * Carries the per-cell values that carousel views read.
 */
using DG.Tweening;
using Meldaren.Data;
using UnityEngine;

namespace Meldaren.UI
{
    public class UICarouselCell : MonoBehaviour
    {
        [Header("Reward type for Spin The Wheel View")]
        public Rewards.Types Reward;
        [Header("Multiplier for Points Multiplier View")]
        public int Multiplier;

        /// <summary>
        /// The cast throws when the transform is not a RectTransform.
        /// </summary>
        public RectTransform RectTransform => (RectTransform)transform;
    }
}
