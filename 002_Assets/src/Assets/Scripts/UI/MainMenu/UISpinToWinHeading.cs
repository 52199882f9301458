/*
 * Breaks a TextMeshPro heading into spawned objects, one per line, word and character, so each
 * letter can pop in with its own DOTween scale tween. Init parses the title text, builds that
 * hierarchy under lettersContainer, hides the source title and fills the shared letters list.
 * Animate then scales every letter up from zero. Reset destroys the spawned lines and shows the
 * title again. Init only appends to the lists, so Reset must run before a rebuild.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UISpinToWinHeading : MonoBehaviour
    {
        [Tooltip("Please note if word contains updated colour as well as size - size adjustment needs to be placed as first parameter")]
        [SerializeField] private TMP_Text title;

        [SerializeField] private RectTransform lettersContainer;
        [SerializeField] private GameObject line;
        [SerializeField] private GameObject word;
        [SerializeField] private GameObject letter;

        [Header("Animation Settings")]
        [SerializeField] private float letterPopupTime;
        [SerializeField] private float lettersDelay;

        /// <summary>
        /// Every spawned character is added here by CreateLetter and read by Animate. Only Reset
        /// empties the list.
        /// </summary>
        private List<TMP_Text> letters = new List<TMP_Text>();
        private List<GameObject> lines = new List<GameObject>();

        /// <summary>
        /// Init's colour-tag parse writes this shared colour and CreateLetter reads it. It is
        /// applied only to a word whose own tag parsed.
        /// </summary>
        private Color updatedCol = new Color();
        private Sequence sequence;

        /// <summary>
        /// This is a verbatim string, so lines split on the two typed characters backslash and n,
        /// not on a newline character.
        /// </summary>
        private const string lineSeparator = @"\n";
        private const string wordsSeparator = @" ";
        private const string colorDetection = "<color=";
        private const string sizeDetection = "<size=";
        private const string sizeCanceletion = "</size>";
        private const string colorCancelation = "</color>";

        public void Init()
        {
            string[] lines = title.text.Split(lineSeparator, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                GameObject lineObj = Instantiate(this.line, lettersContainer.gameObject.transform);
                this.lines.Add(lineObj);
                string[] words = line.Split(wordsSeparator, StringSplitOptions.RemoveEmptyEntries);
                foreach (string word in words)
                {
                    bool hasAdjustedColour = false;
                    string displayedWord = word;
                    float fontSize = 0;
                    GameObject wordView = Instantiate(this.word, lineObj.transform);
                    // Tags are read at fixed offsets, so a word must begin with its size tag. For
                    // "<size=48>Spin", the search for '>' starts after the six tag characters, so
                    // sizeEnd is 8, "48" parses to 48 and the word becomes "Spin".
                    if (displayedWord.Contains(sizeDetection))
                    {
                        int sizeEnd = displayedWord.IndexOf('>', 6);
                        fontSize = float.Parse(displayedWord.Substring(6, sizeEnd - 6)); //size definition up to closing bracket
                        displayedWord = displayedWord.Substring(sizeEnd + 1);
                    }

                    if (displayedWord.Contains(sizeCanceletion))
                    {
                        displayedWord = displayedWord.Replace(sizeCanceletion, "");
                    }

                    // The colour tag must start what remains, with a seven-character hex value. In
                    // "<color=#12AB34>Win" the hex is read from offsets 7 to 13 and the text from
                    // offset 15, leaving "Win".
                    if (displayedWord.Contains(colorDetection))
                    {
                        string hex = displayedWord.Substring(7, 7);
                        displayedWord = displayedWord.Substring(15);
                        if (ColorUtility.TryParseHtmlString(hex, out updatedCol))
                        {
                            hasAdjustedColour = true;
                        }
                    }

                    if (displayedWord.Contains(colorCancelation))
                    {
                        displayedWord = displayedWord.Replace(colorCancelation, "");
                    }

                    // A fontSize of 0 means no size tag was found, and CreateLetter then falls
                    // back to the title's size.
                    CreateLetter(displayedWord, wordView.transform, hasAdjustedColour, fontSize);
                }
            }

            letters.Reverse();

            // The spawned letters replace the title on screen. Layout is rebuilt at the end of the
            // frame so the new objects get positions.
            title.enabled = false;
            StartCoroutine(DelayFrame(() =>
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(lettersContainer);
            }));
        }

        /// <summary>
        /// Destroying each line object also removes its spawned word and letter children. Unity
        /// also calls a method with this name in the editor when the component is added or reset.
        /// </summary>
        public void Reset()
        {
            foreach(GameObject obj in lines)
            {
                Destroy(obj.gameObject);
            }

            lines.Clear();
            letters.Clear();
            title.enabled = true;
        }

        private void CreateLetter(string word, Transform parent, bool hasAdjustedColour, float fontSize)
        {
            for (int i = 0; i < word.Length; i++)
            {
                // The text component is searched for in the children, so it may sit on a child of
                // the letter prefab.
                TMP_Text letter = Instantiate(this.letter, parent.transform).GetComponentInChildren<TextMeshProUGUI>();
                letter.text = word[i].ToString();
                if (fontSize > 0)
                {
                    letter.fontSize = fontSize;
                }
                else
                {
                    letter.fontSize = title.fontSize;
                }

                if (hasAdjustedColour)
                {
                    letter.color = updatedCol;
                }

                letters.Add(letter);
            }
        }

        public Sequence Animate()
        {
            if (sequence != null)
            {
                sequence.Kill();
            }

            sequence = DOTween.Sequence();

            foreach (TMP_Text letter in letters)
            {
                // These zero-duration tweens put every letter at scale zero before the sequence
                // plays.
                letter.DOScale(0f, 0f);
            }

            foreach (TMP_Text letter in letters)
            {
                // Join returns the sequence itself, so SetDelay sets the whole sequence's start
                // delay to lettersDelay on every pass. All joined pops run in parallel over
                // letterPopupTime with an overshooting OutBack ease.
                sequence.Join(letter.DOScale(1f, letterPopupTime).SetEase(Ease.OutBack)).SetDelay(lettersDelay);
            }

            return sequence;
        }

        private IEnumerator DelayFrame(Action nextFrame)
        {
            yield return new WaitForEndOfFrame();
            nextFrame.Invoke();
        }
    }
}
