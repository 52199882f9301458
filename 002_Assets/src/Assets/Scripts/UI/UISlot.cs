/*
 * Each slot holds one CoinSlot at a time. SpawnCoin picks the sprite and reward for the coin's
 * type and scales the coin in, and DestroyCoin scales it out and then hides it. Taps are forwarded
 * only while hasCoin is set. Both scale animations go through the one tween field, so a new one
 * always kills the running one first.
 */
using System;
using DG.Tweening;
using Meldaren.Data.Bonuses;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Meldaren.UI
{
    // A coin slot of the Points Grab bonus: shows the slot's coin (normal or rare, with its points) and raises
    // OnCoinTapped when the coin is tapped; the view removes the coin once the model says it was collected.
    public class UISlot : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private RectTransform coinRect;
        [SerializeField] private Image coinImage;
        [SerializeField] private TMP_Text coinPoints;
        [SerializeField] private Sprite normalCoinSprite;
        [SerializeField] private Sprite rareCoinSprite;

        public Action<CoinSlot> OnCoinTapped;

        private CoinSlot coinSlot;
        private bool hasCoin;
        private Tween coinTween;

        public void SpawnCoin(PointsGrabData gameData, CoinSlot coinSlot)
        {
            this.coinSlot = coinSlot;

            // A slot whose Coin is null is shown as a normal coin with the normal reward.
            bool isRare = coinSlot.Coin != null && coinSlot.Coin.CoinType == CoinType.Rare;
            coinImage.sprite = isRare ? rareCoinSprite : normalCoinSprite;
            coinPoints.text = (isRare ? gameData.RareCoinReward : gameData.CoinReward).ToString();

            KillTween();
            coinRect.gameObject.SetActive(true);
            // The coin grows from zero scale, and OutBack overshoots a little past 1 before
            // settling.
            coinRect.localScale = Vector3.zero;
            coinTween = coinRect.DOScale(1f, 0.3f).SetEase(Ease.OutBack);
            hasCoin = true;
        }

        public void DestroyCoin()
        {
            // This is cleared before the shrink starts, so taps during the 0.2 s scale-out are
            // ignored.
            hasCoin = false;
            KillTween();
            coinTween = coinRect.DOScale(0f, 0.2f).OnComplete(() => coinRect.gameObject.SetActive(false));
        }

        public int GetSlotId()
        {
            // Gives -1 until a coin has been spawned.
            return coinSlot != null ? coinSlot.Id : -1;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (hasCoin)
            {
                OnCoinTapped?.Invoke(coinSlot);
            }
        }

        private void KillTween()
        {
            if (coinTween != null)
            {
                coinTween.Kill();
                coinTween = null;
            }
        }

        private void OnDestroy()
        {
            KillTween();
        }
    }
}
