/*
 * Shows a given number of ring icons for one slider step.
 */
using Meldaren.Data;
using System.Collections.Generic;
using UnityEngine;

namespace Meldaren.UI
{
    public class UIGameDurationSliderValue : MonoBehaviour
    {
        [SerializeField]
        private List<GameObject> rings;

        public void Init(int rings)
        {
            foreach(GameObject ring in this.rings)
            {
                // Activates the rings whose index is below the count: a count of 2 shows the first
                // two and hides the rest.
                ring.SetActive(this.rings.IndexOf(ring) < rings);
            }
        }
    }
}
