/*
 * Shows one player slot on a leaderboard podium: localized placing, name, points or rings
 * depending on game type, podium sprite, and a genius character loaded through Addressables. Init
 * stores the player and game data, sets up the position and score display, and picks Winner for
 * first place and Loser otherwise. It then spawns the character, whose animation follows the state
 * at the moment loading finishes. ResetState returns the slot to Inactive and releases the
 * character. SetState for Winner or Loser reads the stored data, so it must follow Init.
 */
using System;
using Meldaren.Data;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UILeaderboardPlayer : MonoBehaviour
    {
        public enum State
        {
            Winner,
            Loser,
            Inactive
        }

        public RectTransform RectTransform => (RectTransform) transform;

        public State CurrentState => currentState;
        /// <summary>
        /// Starts Inactive; Awake applies the matching visuals.
        /// </summary>
        private State currentState = State.Inactive;

        public UIRings Rings;
        
        public TMP_Text PlayerName;
        
        public TMP_Text Position;

        public GameObject PositionBackground;

        public TMP_Text Points;

        public Color PositionWinnerColor;

        public Color PositionLoserColor;

        public GeniusesCatalogue GeniusCatalogue;

        public Image Podium;

        public Sprite WinnerPodium;

        public Sprite LoserPodium;

        public Sprite InactivePodium;
        
        [SerializeField]
        private CanvasGroup canvasGroup;
        
        [SerializeField]
        private RectTransform geniusRect;
        
        private Player playerData;

        private GameObject genius;

        private UIGenius uiGenius;

        private GameData gameData;
        
        [SerializeField]
        private float geniusRootBaseScale;

        private void Awake()
        {
            // Inactive needs no player data, so it is the one state usable before Init.
            SetState(State.Inactive);
        }

        public void SetState(State state)
        {
            currentState = state;
            
            if(state == State.Inactive)
            {
                canvasGroup.alpha = 0.5f;
                Podium.sprite = LoserPodium;
                PlayerName.text = " ";
                Position.enabled = false;
                Points.enabled = false;
                PositionBackground.SetActive(false);
                Rings.gameObject.SetActive(false);
                // Restores the maximum font size, undoing any value set by SetPlayerNameFontSize.
                PlayerName.fontSizeMax = 65f;
            }
            else if(state == State.Loser)
            {
                canvasGroup.alpha = 1f;
                Podium.sprite = LoserPodium;
                // Needs the playerData and gameData stored by Init.
                Rings.UpdateEarnedRings(playerData, gameData.TargetedRings);
                PlayerName.text = playerData.Name;
                Position.enabled = true;
                PositionBackground.SetActive(true);
            }
            else
            {
                canvasGroup.alpha = 1f;
                // Winner differs from Loser only in the podium sprite.
                Podium.sprite = WinnerPodium;
                Rings.UpdateEarnedRings(playerData, gameData.TargetedRings);
                PlayerName.text = playerData.Name;
                Position.enabled = true;
                PositionBackground.SetActive(true);
            }
        }

        public void Init(Player player, int position, GameData gameData)
        {
            playerData = player;
            // Stored before SetState runs, because SetState reads the ring target from it.
            this.gameData = gameData;
            // GetPosition returns a localization key, not display text.
            Position.text = I2.Loc.LocalizationManager.GetTranslation(GetPosition(position));
            if (position == 1)
            {
                Position.color = PositionWinnerColor;
            }
            else
            {
                Position.color = PositionLoserColor;
            }
            
            // Points show only in Points games and rings only in Standard games; in any other game
            // type both stay hidden.
            Points.enabled = gameData.GameType == Game.Type.Points;
            if(gameData.GameType == Game.Type.Points)
                Points.text = player.CollectedPoints.ToString();
            Rings.gameObject.SetActive(gameData.GameType == Game.Type.Standard);
            
            if (position == 1)
            {
                SetState(State.Winner);
            }
            else
            {
                SetState(State.Loser);
            }
            
            SpawnGenius(playerData.CharacterName);
        }

        public void ResetState()
        {
            SetState(State.Inactive);
            DestroyGenius();
        }

        private string GetPosition(int position)
        {
            // Positions 1 to 5 each map to their own key. Every other value, including 0,
            // negatives and 7 or more, maps to "6th".
            if (position == 1)
                return "1st";
            else if (position == 2)
                return "2nd";
            else if (position == 3)
                return "3rd";
            else if (position == 4)
                return "4th";
            else if (position == 5)
                return "5th";

            return "6th";
        }

        private void SpawnGenius(CharacterData.CharacterName Id)
        {
            // Releases any genius already spawned before requesting a new one.
            DestroyGenius();

            // trackHandle is true, so DestroyGenius can later free the instance with
            // Addressables.ReleaseInstance.
            Addressables.InstantiateAsync(
                (GeniusCatalogue.GetGeniusAddressablePath(Id)),
                geniusRect,
                false,
                true
            ).Completed += (AsyncOperationHandle<GameObject> handle) =>
            {
                genius = handle.Result;
                genius.transform.SetParent(geniusRect);
                genius.transform.localPosition = Vector3.zero;
                // Scale is the catalogue factor times the slot's base scale; for example, 1.5
                // times 0.4 gives 0.6 on every axis.
                genius.transform.localScale = Vector3.one * (GeniusCatalogue.GetGeniusScaleFactor(Id) * geniusRootBaseScale);
                uiGenius = genius.GetComponent<UIGenius>();

                // Reads the state when loading finishes, not when the load was requested.
                if (currentState == State.Winner)
                {
                    uiGenius.AnimateWinning();
                }
                else
                {
                    uiGenius.AnimateSelected();
                }

            };
        }

        public void DestroyGenius()
        {
            if (genius != null)
            {
                // ReleaseInstance destroys the object and also releases its Addressables handle.
                Addressables.ReleaseInstance(genius.gameObject);
                genius = null;
            }
        }

        /// <summary>
        /// Returns the size TextMeshPro currently renders at, which can be below fontSizeMax when
        /// auto-sizing shrinks the text.
        /// </summary>
        public float GetPlayerNameFontSize()
        {
            return PlayerName.fontSize;
        }

        public void SetPlayerNameFontSize(float fontSize)
        {
            PlayerName.fontSizeMax = fontSize;
            // Also makes the name fully opaque.
            PlayerName.alpha = 1f;
        }
    }
}
