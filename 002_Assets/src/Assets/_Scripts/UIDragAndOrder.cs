/*
 * Runs a drag-and-order exercise: answers start outside the slots and are dropped or swapped into
 * numbered slots. dropOptions maps each answer's text to its slot Id, with -1 meaning unplaced.
 * Local drops and swaps publish the map through OnUpdateDropedOptions. UpdateAnswers applies a
 * whole order and publishes it through OnSetDropedOptions instead. SwapToCorrectOrder tweens wrong
 * items into their correct slots.
 */
using DG.Tweening;
using Meldaren.Controllers;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Meldaren.UI
{
    public class UIDragAndOrder : MonoBehaviour
    {
        public List<UIAnswerDrag> DragOptions;
        public List<UIAnswerDrop> DropArea;
        /// <summary>
        /// A value of -1 means the answer is not in any slot; any other value is the Id of the slot
        /// holding it.
        /// </summary>
        public Dictionary<string, int> dropOptions = new Dictionary<string, int>();

        public Action<Dictionary<string, int>> OnUpdateDropedOptions;
        public Action<Dictionary<string, int>> OnSetDropedOptions;

        /// <summary>
        /// An item's answer id is its index in correctDragOptions, which is its correct position in
        /// the order. Drop areas start with no text and report drops back here through
        /// OnAnswerDrop.
        /// </summary>
        public void Init(List<string> dragOptions, List<string> dropOption, List<string> correctDragOptions, Canvas canvas, AudioController audioController, PhotonController photonController, bool containsSuperscriptOrSubscript)
        {
            dropOptions.Clear();
            for (int i = 0; i < DragOptions.Count; i++)
            {
                // Look for corresponding correct answer order
                int index = correctDragOptions.FindIndex(x => x == dragOptions[i]);

                DragOptions[i].Init(dragOptions[i], canvas, index, audioController, containsSuperscriptOrSubscript, photonController, true, i);
                dropOptions.Add(dragOptions[i], -1);
                DragOptions[i].OnAnswerSwaped += OnAnswerSwaped;
            }

            for (int i = 0; i < DropArea.Count; i++)
            {
                DropArea[i].Init(string.Empty, photonController, containsSuperscriptOrSubscript, 1);
                DropArea[i].OnAnswerDrop += OnAnswerDrop;
            }
        }

        /// <summary>
        /// options is ordered by slot, so an answer's index in it is the slot Id it should occupy.
        /// Example: for ["B","A"], A goes to the drop area whose Id is 1. Answers not listed return
        /// to their default position with -1. The map entry is read from the item's Id after
        /// OnDropObject.
        /// </summary>
        public void UpdateAnswers(List<string> options)
        {
            for (int i = 0; i < DragOptions.Count; i++)
            {
                if (options.Contains(DragOptions[i].name))
                {
                    int index = options.FindIndex(x => x == DragOptions[i].name);
                    UIAnswerDrag answers = DragOptions[i];
                    UIAnswerDrop drop = DropArea.Find(x => x.dragAndDrop.Id == index);
                    answers.Rect.anchoredPosition = drop.RectTransform.anchoredPosition;
                    answers.OnDropObject(drop.dragAndDrop.Id);
                    dropOptions[answers.name] = answers.dragAndDropData.Id;
                }
                else
                {
                    DragOptions[i].Rect.anchoredPosition = DragOptions[i].dragAndDropData.DefaultPosition;
                    dropOptions[DragOptions[i].name] = -1;
                }
            }

            OnSetDropedOptions?.Invoke(dropOptions);
        }

        /// <summary>
        /// Drops onto items whose drag is disabled are ignored. Otherwise the item snaps to the
        /// slot, takes that slot's swap setting and is recorded.
        /// </summary>
        private void OnAnswerDrop(UIAnswerDrag answer, UIAnswerDrop drop)
        {
            if (!answer.isDragDisable)
            {
                answer.Rect.anchoredPosition = drop.RectTransform.anchoredPosition;
                answer.OnDropObject(drop.dragAndDrop.Id);
                answer.EnableSwapable(drop.isDragSwapEnable);
                UpdateDropOption(answer);
            }
        }

        private void OnAnswerClicked(UIAnswerDrag answer)
        {
            answer.dragAndDropData.Id = -1;
            UpdateDropOption(answer);
        }

        /// <summary>
        /// Both Ids are read after the swap, and the live dictionary is passed to listeners.
        /// </summary>
        private void OnAnswerSwaped(UIAnswerDrag swap1, UIAnswerDrag swap2)
        {
            dropOptions[swap1.name] = swap1.dragAndDropData.Id;
            dropOptions[swap2.name] = swap2.dragAndDropData.Id;

            OnUpdateDropedOptions?.Invoke(dropOptions);
        }

        private void UpdateDropOption(UIAnswerDrag option)
        {
            dropOptions[option.name] = option.dragAndDropData.Id;
            OnUpdateDropedOptions?.Invoke(dropOptions);
        }

        /// <summary>
        /// Each wrong item glides to the drop area at index AnswerId over 1s. Starts are staggered
        /// by 0.2s, so three wrong items start at 0, 0.2 and 0.4s and finish by 1.4s. DOKill stops
        /// any tween already running on that rect first.
        /// </summary>
        public void SwapToCorrectOrder()
        {
            float delay = 0.0f;
            foreach (UIAnswerDrag item in DragOptions)
            {
                if (!item.dragAndDropData.IsCorrect)
                {
                    Vector2 targetPos = DropArea[item.dragAndDropData.AnswerId].RectTransform.anchoredPosition;
                    item.Rect.DOKill();
                    item.Rect.DOAnchorPos(targetPos, 1).SetDelay(delay).SetEase(Ease.InOutSine);
                    delay += 0.2f;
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
