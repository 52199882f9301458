/*
 * Scales a list of transforms from a configurable starting scale up to a uniform 0.8 over duration
 * seconds; Init resets them first, otherwise Animate tweens from their current scale.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

namespace Meldaren.UI
{
    public class UIParticleGrow : MonoBehaviour
    {
        [SerializeField]
        private List<Transform> particleElements;
        [SerializeField]
        private Vector3 initScale = new(0.2f, 0.2f, 0.2f);
        [SerializeField]
        private float duration = 0.5f;

        public void Init()
        {
            foreach (var element in particleElements)
            {
                element.localScale = initScale;
            }
        }

        public void Animate()
        {
            foreach (var element in particleElements)
            {
                element.DOScale(0.8f, duration);
            }
        }
    }
}
