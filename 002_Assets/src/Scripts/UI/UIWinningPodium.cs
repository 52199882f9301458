/*
 * Shows one player on the end-of-game podium: the name, either a points count or a state text
 * depending on the game type, and the player's character. The character is spawned as an
 * addressable instance and plays a win or lose animation. Init marks the podium as filled at once,
 * while the character only arrives when the async load completes. ResetPodium releases the
 * character and clears the flag so the podium can be used again.
 */
using Meldaren.Data;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Meldaren.UI
{
    public class UIWinningPodium : MonoBehaviour
    {
        public TMP_Text PlayerName;
        public TMP_Text State;
        public TMP_Text Points;
        public GeniusesCatalogue GeniusCatalogue;

        private GameObject genius;
        public UIGenius UiGenius;
        [SerializeField] private RectTransform geniusRect;
        [SerializeField] private float geniusRootBaseScale;

        private bool isPlayerInitialized;
        public bool IsPlayerInitialized => isPlayerInitialized;

        public void Init(Player player, GameData gameData, bool isWinner)
        {
            PlayerName.text = player.Name;
            // Points games show the collected points; every other game type shows the State text
            // instead.
            State.enabled = gameData.GameType != Game.Type.Points;
            Points.enabled = gameData.GameType == Game.Type.Points;

            if (gameData.GameType == Game.Type.Points)
            {
                Points.text = player.CollectedPoints.ToString();
            }

            SpawnGenius(player.CharacterName, isWinner);
            isPlayerInitialized = true;
        }

        private void SpawnGenius(CharacterData.CharacterName Id, bool isWinner)
        {
            // Any character left from an earlier Init is released before a new one is requested.
            DestroyGenius();

            Addressables.InstantiateAsync(
                    GeniusCatalogue.GetGeniusAddressablePath(Id),
                    geniusRect,
                    false)
                .Completed += handle =>
            {
                genius = handle.Result;
                genius.transform.SetParent(geniusRect);
                genius.transform.localPosition = Vector3.zero;
                // The scale is the catalogue factor for this character times the base scale; a
                // factor of 1.2 with a base of 0.5 gives 0.6.
                genius.transform.localScale =
                    Vector3.one * GeniusCatalogue.GetGeniusScaleFactor(Id) * geniusRootBaseScale;

                UiGenius = genius.GetComponent<UIGenius>();

                if (isWinner)
                {
                    UiGenius.AnimateWinning();
                }
                else
                {
                    UiGenius.AnimateLosing();
                }
            };
        }

        public void DestroyGenius()
        {
            if (genius != null)
            {
                // Instances made with InstantiateAsync are released through Addressables so that
                // the loaded asset's reference count drops.
                Addressables.ReleaseInstance(genius.gameObject);
                genius = null;
            }
        }

        public void ResetPodium()
        {
            DestroyGenius();
            isPlayerInitialized = false;
        }

        public float GetPlayerNameFontSize()
        {
            return PlayerName.fontSize;
        }

        public void SetPlayerNameFontSize(float fontSize)
        {
            PlayerName.fontSizeMax = fontSize;
            PlayerName.alpha = 1f;
        }
    }
}
