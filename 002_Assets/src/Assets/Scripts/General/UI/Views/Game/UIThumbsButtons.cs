using System;
using UnityEngine;

namespace Meldaren.UI
{
    // The like / dislike buttons under a question's result: the player's feedback on the question.
    public class UIThumbsButtons : MonoBehaviour
    {
        [SerializeField] private GameObject likeSelected;
        [SerializeField] private GameObject dislikeSelected;

        public Action OnLikeTapped;
        public Action OnDislikeTapped;

        // No thumb chosen yet.
        public void Init()
        {
            SetState(false, false);
        }

        public void ButtonLikeTapped()
        {
            SetState(true, false);
            OnLikeTapped?.Invoke();
        }

        public void ButtonDislikeTapped()
        {
            SetState(false, true);
            OnDislikeTapped?.Invoke();
        }

        private void SetState(bool isLiked, bool isDisliked)
        {
            likeSelected.SetActive(isLiked);
            dislikeSelected.SetActive(isDisliked);
        }
    }
}
