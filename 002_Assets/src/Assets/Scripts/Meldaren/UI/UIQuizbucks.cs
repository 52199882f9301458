/*
 * Shows one purchasable quizbucks option. Init writes the price text and schedules a layout
 * rebuild of PriceRect for the next frame. Tapping the purchase button passes the assigned
 * Quizbucks to whoever subscribed to OnSelected.
 */
using System.Collections;
using Meldaren.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UIQuizbucks : MonoBehaviour
    {
        public TMP_Text QuizbucksPrice;
        public RectTransform PriceRect;
        public Quizbucks Quizbucks;

        public System.Action<Quizbucks> OnSelected;


        public void Init(string price)
        {
            QuizbucksPrice.text = price;
            StartCoroutine(FixLayout());
        }

        public void ButtonPurchaseQuizbucksTapped()
        {
            OnSelected?.Invoke(Quizbucks);
        }

        IEnumerator FixLayout()
        {
            yield return new WaitForEndOfFrame(); //wait for 1 frame.  Any less and the layout will not be forced right.
            // Rebuilding makes PriceRect's size follow the newly written price text.
            LayoutRebuilder.ForceRebuildLayoutImmediate(PriceRect);
        }
    }
}
