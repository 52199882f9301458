/*
 * Shows a list cell's data as plain text through ToString, and reports string as its data type.
 */
using System;
using TMPro;
using UnityEngine;

namespace Meldaren.UI
{
	public class UICategory : MonoBehaviour, IListCell
	{
		[SerializeField]
		private TMP_Text attribute;

		public void Init(object data)
		{
			attribute.text = data.ToString();
        }

		public Type GetDataType()
		{
			return typeof(string);
		}
	}
}
