/*
 * Shows a list cell's text by treating its data as a localisation term and showing the
 * translation.
 */
using I2.Loc;
using System;
using UnityEngine;

using TMPro;

namespace Meldaren.UI
{
    public class UIAttribute : MonoBehaviour, IListCell
    {
        [SerializeField]
        private TMP_Text attribute;

        public void Init(object data)
        {
            // The data must be a string, or the cast throws.
            attribute.text = LocalizationManager.GetTranslation(((string)data));
        }

        public Type GetDataType()
        {
            return typeof(string);
        }
    }

}
