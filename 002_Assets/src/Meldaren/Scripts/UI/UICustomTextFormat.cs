/*
 * Gives text a wobbly, uneven look by putting TextMeshPro rotate and voffset tags in front of each
 * character, taken in turn from an eight-step pattern. Start caches the text component, so Init
 * has to run after Start.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Meldaren.UI
{
    public class UICustomTextFormat : MonoBehaviour
    {
        private TMP_Text tmpText;
        /// <summary>
        /// Cycled per character, so character i gets entry i mod 8.
        /// </summary>
        private List<string> deformationPattern = new List<string>
        {
            "<rotate=7><voffset=0.05em>",
            "<rotate=0><voffset=-0.05em>",
            "<rotate=2><voffset=0em>",
            "<rotate=-5><voffset=-0.1em>",
            "<rotate=5><voffset=0.1em>",
            "<rotate=-5><voffset=-0.05em>",
            "<rotate=-7><voffset=0em>",
            "<rotate=0><voffset=-0.1em>"
        };
        private List<string> deformationPrefixses = new List<string>();

        private void Start()
        {
            tmpText = GetComponent<TMP_Text>();
        }

        public void Init(string text)
        {
            deformationPrefixses = new List<string>();

            // Repeats the pattern enough times to cover every character; for example, 10
            // characters need ceil(10/8) = 2 copies, giving 16 prefixes.
            var iterationCount = Mathf.CeilToInt(((float)text.Length / (float)deformationPattern.Count));

            for(int i = 0; i < iterationCount; i++)
            {
                foreach(var distortion in deformationPattern)
                {
                    deformationPrefixses.Add(distortion);
                }
            }
            tmpText.text = FormattedString(text);
        }

        private string FormattedString(string text)
        {
            string newText = null;
            for (int i = 0; i < text.Length; i++)
            {
                // Each character gets its own prefix, and the next prefix sets both values again,
                // so each tag pair affects only one character.
                newText += $"{deformationPrefixses[i]}{text[i]}";
            }

            return newText;
        }
    }
}
