/*
 * Clears the thumbnail cache each time gameModel raises OnGameStarted while this component is
 * enabled, and passes thumbnail requests, with their url, timestamp and success callback,
 * unchanged to ThumbnailsCacheModel.
 */
using UnityEngine;
using Meldaren.Models;
using System;

namespace Meldaren.Controllers
{
    public class ThumbnailsController : MonoBehaviour
    {
        public ThumbnailsModel ThumbnailsCacheModel;

        [SerializeField]
        private GameModel gameModel;

        private void OnEnable()
        {
            gameModel.OnGameStarted += OnGameStarted;
        }

        private void OnDisable()
        {
            gameModel.OnGameStarted -= OnGameStarted;
        }

        public void GetThumbnailImage(string url, string timeStamp, Action<Texture2D> OnSuccess)
        {
            ThumbnailsCacheModel.GetThumbnailImage(url, timeStamp, OnSuccess);
        }

        private void OnGameStarted()
        {
            ThumbnailsCacheModel.ClearCache();
        }
    }
}
