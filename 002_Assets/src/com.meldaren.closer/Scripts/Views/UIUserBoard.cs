using System;
using System.Collections.Generic;
using DG.Tweening;
using Meldaren.Data;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Meldaren.UI
{
    // A player's token on the virtual board (a cell of SelectRemoteQuestionView's Players list): the player's
    // genius, placed on a board space and walked along a path of spaces.
    public class UIUserBoard : MonoBehaviour, IListCell
    {
        public GeniusesCatalogue GeniusCatalogue;

        // The board space the token stands on, -1 before its first move.
        public int CurrentIndexPosition = -1;

        [SerializeField] private RectTransform characterRect;
        [SerializeField] private CanvasGroup characterCanvasGroup;
        [SerializeField] private RectTransform geniusRect;
        [SerializeField] private float geniusRootBaseScale = 1f;
        // The token's scale while its player is choosing a move.
        [SerializeField] private float activeScale = 1.3f;
        [SerializeField] private float stepDuration = 0.3f;

        private Player player;
        private GameObject genius;
        private Sequence moveSequence;

        public void Init(object data)
        {
            player = (Player)data;
            CurrentIndexPosition = player.BoardIndex;
            SpawnGenius(player.CharacterName);
        }

        public Type GetDataType()
        {
            return typeof(Player);
        }

        public Player GetPlayer()
        {
            return player;
        }

        public void SetUserOnBoard(RectTransform space)
        {
            transform.position = space.position;
        }

        public void SetUserOnBoard(Vector3 localPosition)
        {
            transform.localPosition = localPosition;
        }

        public void SetCharacterAlpha(float alpha)
        {
            characterCanvasGroup.alpha = alpha;
        }

        // The dice result while the player chooses where to move (the token stands out), 0 once the move is chosen.
        public void SetCharacterSize(int size)
        {
            characterRect.localScale = Vector3.one * (size > 0 ? activeScale : 1f);
        }

        // Walks the token space by space along the path, ending on the space with the given board index.
        public void MoveUserOnBoard(List<RectTransform> path, int index, Action onComplete)
        {
            KillMove();

            moveSequence = DOTween.Sequence();
            foreach (RectTransform space in path)
            {
                moveSequence.Append(transform.DOMove(space.position, stepDuration).SetEase(Ease.OutQuad));
            }
            moveSequence.AppendCallback(() =>
            {
                CurrentIndexPosition = index;
                onComplete?.Invoke();
            });
        }

        public void Reset()
        {
            KillMove();
            SetCharacterAlpha(1f);
            SetCharacterSize(0);
            CurrentIndexPosition = -1;
            DestroyGenius();
        }

        private void SpawnGenius(CharacterData.CharacterName id)
        {
            DestroyGenius();
            Addressables.InstantiateAsync(GeniusCatalogue.GetGeniusAddressablePath(id), geniusRect, false, true).Completed += handle =>
            {
                genius = handle.Result;
                genius.transform.SetParent(geniusRect);
                genius.transform.localPosition = Vector3.zero;
                genius.transform.localScale = Vector3.one * GeniusCatalogue.GetGeniusScaleFactor(id) * geniusRootBaseScale;
            };
        }

        private void DestroyGenius()
        {
            if (genius != null)
            {
                Addressables.ReleaseInstance(genius);
                genius = null;
            }
        }

        private void KillMove()
        {
            if (moveSequence != null)
            {
                moveSequence.Kill();
                moveSequence = null;
            }
        }

        private void OnDestroy()
        {
            KillMove();
            DestroyGenius();
        }
    }
}
