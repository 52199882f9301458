/*
 * Spins a rectangle clockwise about its z axis at rotationSpeed degrees per second, independent of
 * frame rate; at 60 fps the default turns about 2.3 degrees per frame.
 */
using UnityEngine;

namespace Meldaren.UI
{
    public class UILoadingSpinner : MonoBehaviour
    {
        [SerializeField] 
        private RectTransform spinnerRect;

        [SerializeField] 
        private float rotationSpeed = 140.0f;

        private void Update()
        {
            spinnerRect.Rotate(0, 0, -rotationSpeed * Time.deltaTime);
        }
    }
}
