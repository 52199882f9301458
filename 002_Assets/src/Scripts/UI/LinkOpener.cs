using System;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Meldaren.UI
{
    // Sits on a TMP text that holds <link="id">…</link> tags: a tap on a link raises onLinkTapped with the
    // link's id, a tap on the rest of the text raises onTextWhitoutAnyLinkTapped.
    [RequireComponent(typeof(TMP_Text))]
    public class LinkOpener : MonoBehaviour, IPointerClickHandler
    {
        public Action<string> onLinkTapped;
        public Action onTextWhitoutAnyLinkTapped;

        private static readonly Regex richTextTag = new Regex("<[^<>]*>");
        private static readonly Regex linkTag = new Regex("^<link=\"?([^\">]*)\"?>$", RegexOptions.IgnoreCase);

        private TMP_Text text;

        private void Awake()
        {
            text = GetComponent<TMP_Text>();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // The text sits on a screen-space overlay canvas, so no camera is needed.
            int index = TMP_TextUtilities.GetCursorIndexFromPosition(text, eventData.position, null);
            string link = index < 0 ? null : FindLink(text.text, index);

            if (link != null)
            {
                onLinkTapped?.Invoke(link);
            }
            else
            {
                onTextWhitoutAnyLinkTapped?.Invoke();
            }
        }

        // The id of the link around the given index of the shown text (the text without its tags), else null.
        private static string FindLink(string richText, int index)
        {
            if (string.IsNullOrEmpty(richText))
            {
                return null;
            }

            int shown = 0;
            int linkStart = -1;
            string linkId = null;
            int position = 0;

            foreach (Match tag in richTextTag.Matches(richText))
            {
                shown += tag.Index - position;
                position = tag.Index + tag.Length;

                Match open = linkTag.Match(tag.Value);
                if (open.Success)
                {
                    linkId = open.Groups[1].Value;
                    linkStart = shown;
                }
                else if (tag.Value.Equals("</link>", StringComparison.OrdinalIgnoreCase) && linkId != null)
                {
                    if (shown > linkStart && index >= linkStart && index <= shown)
                    {
                        return linkId;
                    }
                    linkId = null;
                }
            }

            return null;
        }
    }
}
