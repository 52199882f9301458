/*
 * Keeps the card's own state in step with GameSetupController: IsSelected, the genius and assists
 * on teamData, and the spawned genius. Init restores a team already chosen in the setup. The
 * select button toggles the team into or out of the setup. The character button opens
 * ChooseCharacterView and selects the team if it is not selected yet. Assigning a genius stops the
 * pulse, hides the background and loads the genius as an Addressables instance. The card releases
 * that instance when the genius is replaced, the team is deselected or the card is destroyed.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Meldaren.Controllers;
using Meldaren.Data;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

namespace Meldaren.UI
{
    // A team's card in the teams step of the new-game setup (a cell of SelectTeamsView's TeamsList): the team
    // is selected for the game, and given a genius through ChooseCharacterView; the team card twin of
    // UIPlayerCardCell.
    public class UITeamCardCell : MonoBehaviour, IListCell
    {
        public GameSetupController GameSetupController;
        public PlayersController PlayersController;
        public GeniusesCatalogue GeniusCatalogue;

        public TMP_Text TeamName;
        public Image SelectButtonImage;
        public Color SelectedColour;
        public Color UnSelectedColour;
        public Image CharacterBackground;

        public bool IsSelected;
        public float AspectRatioFactor = 1f;

        [SerializeField] private RectTransform geniusRect;
        [SerializeField] private float geniusRootBaseScale;

        private TeamInfoData teamData;
        private Tween characterTween;
        private GameObject genius;

        public void Init(object data)
        {
            // The cast throws for anything but TeamInfoData, the type GetDataType reports.
            teamData = (TeamInfoData)data;
            SetState(false);
            TeamName.text = teamData.DisplayName;

            // The setup's own copy is looked up, so a card built for a team already in the setup
            // shows that team's genius and assists.
            TeamInfoData selectedTeam = GameSetupController.GetSelectedTeamData(teamData);
            if (selectedTeam != null)
            {
                IsSelected = true;
                AssignCharacter(selectedTeam.CharacterName);
                teamData.AssistAmount = selectedTeam.AssistAmount;
                // This runs after AssignCharacter, so AnimateCharacterActive sees the restored
                // genius and pulses only when there is none.
                SetState(true);
            }
        }

        public Type GetDataType()
        {
            return typeof(TeamInfoData);
        }

        // New data of the same team (after an edit): its chosen genius and assists stay.
        public void UpdateTeamData(TeamInfoData teamData)
        {
            // The incoming object is changed in place to carry the current genius and assists
            // before it replaces the old data.
            teamData.CharacterName = this.teamData.CharacterName;
            teamData.AssistAmount = this.teamData.AssistAmount;
            this.teamData = teamData;
            TeamName.text = teamData.DisplayName;

            if (IsSelected)
            {
                // Only a selected team is in the setup, so only then is the setup's copy replaced.
                GameSetupController.UpdateTeam(teamData);
            }
        }

        // A selected team without a genius pulses its empty genius place.
        public void AnimateCharacterActive()
        {
            if (IsSelected && teamData.CharacterName == CharacterData.CharacterName.Unselected)
            {
                KillCharacterAnimation();
                CharacterBackground.color = new Color(1, 1, 1, 0.2f);
                // The background starts at 0.2 alpha and fades to 1 and back in 0.9 s steps,
                // looping forever (-1) until KillCharacterAnimation.
                characterTween = CharacterBackground.DOFade(1, 0.9f).SetLoops(-1, LoopType.Yoyo);
            }
        }

        public void ButtonSelectTapped()
        {
            if (IsTeamsLimitReached())
            {
                return;
            }

            IsSelected = !IsSelected;
            SetState(IsSelected);

            if (IsSelected)
            {
                GameSetupController.SelectTeam(teamData);
            }
            else
            {
                // Deselecting hands the genius back to the setup through UnselectCharacter and
                // resets the card to Unselected.
                if (teamData.CharacterName != CharacterData.CharacterName.Unselected)
                {
                    GameSetupController.UnselectCharacter(teamData.CharacterName);
                    teamData.CharacterName = CharacterData.CharacterName.Unselected;
                }

                DestroyGenius();
                CharacterBackground.gameObject.SetActive(true);
                GameSetupController.DeselectTeam(teamData);
            }
        }

        public void ButtonSelectCharacterTapped()
        {
            if (IsTeamsLimitReached())
            {
                return;
            }

            // When ChooseCharacterView returns a genius, the team's previous genius is handed back
            // through UnselectCharacter before the new one is assigned.
            ChooseCharacterView.Instance.Show(characterName =>
            {
                if (teamData.CharacterName != CharacterData.CharacterName.Unselected)
                {
                    GameSetupController.UnselectCharacter(teamData.CharacterName);
                }

                AssignCharacter(characterName);

                // An unselected team is then selected through the button's own path. That path
                // calls SelectTeam with the genius already on teamData, so the card does not
                // pulse.
                if (!IsSelected)
                {
                    ButtonSelectTapped();
                }
            });
        }

        public void ButtonEditTapped()
        {
            PlayersController.SelectTeam(teamData);
        }

        // At most 6 teams play: an unselected card says so instead of joining a seventh.
        private bool IsTeamsLimitReached()
        {
            // A selected card is never blocked. For example, with SelectedTeamsCounter at 6, an
            // unselected card shows the alert and stays unselected.
            if (IsSelected || GameSetupController.SelectedTeamsCounter < 6)
            {
                return false;
            }

            var alert = new AlertData
            {
                TitleTerm = Constants.TERM_WARNING,
                MessageTerm = Constants.TERM_YOU_CAN_ONLY_ADD_MAX_PLAYERS,
                ButtonTerms = new List<string> { Constants.TERM_OK }
            };
            ModalView.Instance.ShowAlert(alert, true);
            return true;
        }

        private void SetState(bool isSelected)
        {
            SelectButtonImage.color = isSelected ? SelectedColour : UnSelectedColour;

            if (isSelected)
            {
                AnimateCharacterActive();
            }
            else
            {
                KillCharacterAnimation();
            }
        }

        private void AssignCharacter(CharacterData.CharacterName characterName)
        {
            teamData.CharacterName = characterName;

            if (characterName != CharacterData.CharacterName.Unselected)
            {
                KillCharacterAnimation();
                CharacterBackground.gameObject.SetActive(false);
                SpawnGenius(characterName);
            }
        }

        private void SpawnGenius(CharacterData.CharacterName id)
        {
            DestroyGenius();
            // The genius loads asynchronously under geniusRect, and genius is set only when
            // loading completes.
            Addressables.InstantiateAsync(GeniusCatalogue.GetGeniusAddressablePath(id), geniusRect, false, true).Completed += handle =>
            {
                genius = handle.Result;
                genius.transform.SetParent(geniusRect);
                genius.transform.localPosition = Vector3.zero;
                // The scale multiplies the catalogue's factor for this genius, the cell's base
                // scale and AspectRatioFactor; for example, 1.2 × 0.5 × 1 gives 0.6.
                genius.transform.localScale = Vector3.one * GeniusCatalogue.GetGeniusScaleFactor(id) * geniusRootBaseScale * AspectRatioFactor;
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

        private void KillCharacterAnimation()
        {
            if (characterTween != null)
            {
                characterTween.Kill();
                characterTween = null;
            }

            // Resets the alpha the pulse left behind, since the tween can be killed mid-fade.
            CharacterBackground.color = Color.white;
        }

        private void OnDestroy()
        {
            KillCharacterAnimation();
            DestroyGenius();
        }
    }
}
