/*
 * Runs a drag-and-match exercise in which each draggable answer sits in a numbered slot.
 * dropOptions maps each answer's text to the slot it currently occupies. Init pairs every drag
 * item with the slot of its correct partner and subscribes to swap events. Swaps and externally
 * supplied orders update the map; swaps also publish it through OnUpdateDropedOptions.
 * SwapToCorrectOrder snaps wrong items into place, and SetDisableState locks every item.
 */
using Meldaren.Controllers;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Meldaren.UI
{
    public class UIDragAndMatch : MonoBehaviour
    {
        public List<UIAnswerDrag> DragOptions;
        public List<UIAnswerDrop> DropArea;
        /// <summary>
        /// Each answer text starts at its own index and is only ever reassigned to another slot
        /// index. Answer texts must be unique, because Add throws on a duplicate key.
        /// </summary>
        private Dictionary<string, int> dropOptions = new Dictionary<string, int>();
        public Action<Dictionary<string, int>> OnUpdateDropedOptions;

        /// <summary>
        /// correctDragOptions is read as pairs, with the partner of the entry at index v stored at
        /// v+4. The partner's position in dropOption becomes the item's correct slot c. Example: if
        /// "A" is at v=1 and entry 5 equals dropOption[2], item "A" gets c=2. dragOptions needs at
        /// least DragOptions.Count entries.
        /// </summary>
        public void Init(List<string> dragOptions, List<string> dropOption, List<string> correctDragOptions, Canvas canvas, AudioController audioController, PhotonController photonController, bool containsSuperscriptOrSubscript)
        {
            dropOptions.Clear();
            for (int i=0; i<DragOptions.Count; i++)
            {
                int v = correctDragOptions.FindIndex(x => x == dragOptions[i]);
                int c = dropOption.FindIndex(x => x == correctDragOptions[v + 4]);
                DragOptions[i].Init(dragOptions[i], canvas, c, audioController, containsSuperscriptOrSubscript, photonController, true, i);
                dropOptions.Add(dragOptions[i], i);
                DragOptions[i].OnAnswerSwaped += OnAnswerSwaped;
            }

            for (int i = 0; i < DropArea.Count; i++)
            {
                if (dropOption != null)
                    DropArea[i].Init(dropOption[i], photonController, containsSuperscriptOrSubscript, 0);
            }
        }

        /// <summary>
        /// options[i] names the answer now in slot i. The answer is found by matching its
        /// GameObject name against that text, moved to the default position of the drag item at
        /// index i, and told it dropped on slot i. Null or empty entries are skipped.
        /// </summary>
        public void UpdateAnswers(string[] options)
        {
            for (int i = 0; i < options.Length; i++)
            {
                if (!string.IsNullOrEmpty(options[i]))
                {
                    UIAnswerDrag answerDrag = DragOptions.Find(x => x.name == options[i]);
                    answerDrag.Rect.anchoredPosition = DragOptions[i].dragAndDropData.DefaultPosition;
                    answerDrag.OnDropObject(i);
                }

                if (options[i] != null && dropOptions.ContainsKey(options[i]))
                {
                    dropOptions[options[i]] = i;
                }
            }
        }

        /// <summary>
        /// This does the same slot bookkeeping as UpdateAnswers but moves nothing on screen.
        /// </summary>
        public void DropOptionsUpdate(string[] options)
        {
            for (int i = 0; i < options.Length; i++)
            {
                if (options[i] != null && dropOptions.ContainsKey(options[i]))
                {
                    dropOptions[options[i]] = i;
                }
            }
        }

        /// <summary>
        /// Both items' Ids are read after the swap has happened. Listeners receive the live
        /// dictionary itself, so later changes show through any reference they keep.
        /// </summary>
        private void OnAnswerSwaped(UIAnswerDrag swap1, UIAnswerDrag swap2)
        {
            dropOptions[swap1.name] = swap1.dragAndDropData.Id;
            dropOptions[swap2.name] = swap2.dragAndDropData.Id;

            OnUpdateDropedOptions?.Invoke(dropOptions);
        }

        /// <summary>
        /// Each wrong item jumps instantly to the default position of the drag item whose index
        /// equals its AnswerId.
        /// </summary>
        public void SwapToCorrectOrder()
        {
            foreach(UIAnswerDrag item in DragOptions)
            {
                if (!item.dragAndDropData.IsCorrect)
                {
                    item.Rect.anchoredPosition = DragOptions[item.dragAndDropData.AnswerId].dragAndDropData.DefaultPosition;
                }
            }
        }

        public void SetDisableState()
        {
            foreach (var option in DragOptions)
            {
                option.SetDisableState();
            }
        }
    }
}
