/*
 * Tracks at most one selected genius and turns toggle requests into selected or unselected events
 * carrying the catalogue entry. ToggleGenius updates SelectedGenius first, then looks the id up in
 * the catalogue. Only selection is logged to analytics, and an id missing from the catalogue is
 * logged as an error with no event raised.
 */
using System;
using Meldaren.Controllers;
using Meldaren.Data;
using UnityEngine;

namespace Meldaren.Models
{
    public class GeniusesInfoModel : MonoBehaviour, IModel
    {
        public GeniusesCatalogue GeniusesCatalogue;

        [HideInInspector]
        public CharacterData.CharacterName SelectedGenius;

        public Action<GeniusData> OnGeniusSelected;
        public Action<GeniusData> OnGeniusUnselected;

        public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
        {
            OnInitCompleted?.Invoke(this);
        }
        
        /// <summary>
        /// Toggling the current genius clears the selection, and toggling any other id switches
        /// straight to it. In that switch, no unselect event is raised for the genius that was
        /// selected before.
        /// </summary>
        public void ToggleGenius(CharacterData.CharacterName id)
        {
            if (SelectedGenius == id)
            {
                SelectedGenius = CharacterData.CharacterName.Unselected;
                UnselectGenius(id);
            }
            else
            {
                SelectedGenius = id;
                SelectGenius(id);
            }
        }
        
        private void SelectGenius(CharacterData.CharacterName id)
        {
            var geniusData = GeniusesCatalogue.Geniuses.Find(g => g.Id == id);
            
            if (geniusData != null)
            {
                AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogGeniusesViewGeniusSelected(geniusData.Id);
                OnGeniusSelected?.Invoke(geniusData);
            }
            else
            {
                Debug.LogError($"Genius with name = {id} not found!");
            }
        }

        private void UnselectGenius(CharacterData.CharacterName id)
        {
            var geniusData = GeniusesCatalogue.Geniuses.Find(g => g.Id == id);

            if (geniusData != null)
            {
                OnGeniusUnselected?.Invoke(geniusData);
            }
            else
            {
                Debug.LogError($"Genius with name = {id} not found!");
            }
        }
    }
}
