/*
 * Lists the valid how-to-play entries from the global config in a horizontal scroll list, with
 * arrow buttons to step through it. On appear it subscribes to the close request from
 * InstructionsModel, fills the list and wires each cell's tap to OnCellTapped. On disappear it
 * detaches both before clearing the list, so handlers come off the same cells they went on.
 * Tapping a cell closes the overlay and starts that entry's video.
 */
using System.Collections;
using DG.Tweening;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class HowToPlayOverlayView : UIView
    {
        public AudioController AudioController;
        public InstructionsModel InstructionsModel;
        public InstructionsController InstructionsController;
        
        [SerializeField] UIList uiList;
        [SerializeField] GameObject leftArrow;
        [SerializeField] GameObject rightArrow;
        [SerializeField] RectTransform contentRect;
        [SerializeField] RectTransform safeAreaRect;
        [SerializeField] ScrollRect scrollRect;
        [SerializeField] RectTransform cellRect;
        [SerializeField] UISegue segueClose;
  
        /// <summary>
        /// Read on every access, so it reflects whatever list GlobalConfig holds at that moment.
        /// </summary>
        private System.Collections.Generic.List<HowToPlayConfig> HowToPlayConfig => GlobalConfigModel.GlobalConfig.HowToPlayConfig;

        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);

            InstructionsModel.OnCloseHowToPlayOverlay += OnCloseHowToPlayOverlay;

            PopulateData();
        }
        
        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            
            InstructionsModel.OnCloseHowToPlayOverlay -= OnCloseHowToPlayOverlay;

            foreach (GameObject go in uiList.Cells)
            {
                go.GetComponent<HowToPlayCell>().OnTapped -= OnCellTapped;
            }
            
            uiList.Clear();
        }

        void OnCloseHowToPlayOverlay()
        {
            segueClose.Perform();
        }

        void PopulateData()
        {
            System.Collections.Generic.List<HowToPlayConfig> validConfig = new System.Collections.Generic.List<HowToPlayConfig>();
            
            foreach (var howToPlayConfig in HowToPlayConfig)
            {
                // Entries whose IsValid is false get no cell, so the list can be shorter than the
                // config.
                if (howToPlayConfig.IsValid)
                {
                    validConfig.Add(howToPlayConfig);
                }
            }
            
            uiList.Populate(new ArrayList(validConfig));
            // Layout sizes are settled only later in the frame, so arrow visibility and the scroll
            // reset wait for the coroutine.
            StartCoroutine(nameof(WaitToUpdatePopulateData));
            
            // Handlers are attached after Populate, to the cells the list holds then;
            // ViewDisappeared detaches them from the same Cells collection.
            foreach (GameObject go in uiList.Cells)
            {
                go.GetComponent<HowToPlayCell>().OnTapped += OnCellTapped;
            }
        }

        void OnCellTapped(string id, string url)
        {
            AudioController.PlaySound("Button Tap");
                
            segueClose.Perform();
            VideoPlayerView.Instance.ShowVideo(id, url);
        }

        void ShowArrows()
        {
            // Both arrows share one test and show only when the content is wider than the safe
            // area; for example, content 1200 wide in a 1000-wide safe area shows both.
            leftArrow.SetActive(contentRect.rect.width > safeAreaRect.rect.width);
            rightArrow.SetActive(contentRect.rect.width > safeAreaRect.rect.width);
        }
        
        IEnumerator WaitToUpdatePopulateData()
        {
            yield return new WaitForEndOfFrame();
            ShowArrows();
            scrollRect.horizontalNormalizedPosition = 0;
            scrollRect.velocity = Vector2.zero;
        }

        public void ButtonLeftArrowTapped()
        {
            AudioController.PlaySound("Button Tap");
            // Moving the content right reveals cells further left. Each step is one cell width
            // plus a 70-unit gap, animated over 0.2 s; with 300-wide cells the content shifts by
            // +370.
            float newPositionX = contentRect.localPosition.x + cellRect.rect.width + 70f;
            contentRect.DOLocalMoveX(newPositionX, 0.2f);
        }
        
        public void ButtonRightArrowTapped()
        {
            AudioController.PlaySound("Button Tap");
            float newPositionX = contentRect.localPosition.x - cellRect.rect.width - 70f;
            contentRect.DOLocalMoveX(newPositionX, 0.2f);
        }
        
        public void ButtonCloseTapped()
        {
            AudioController.PlaySound("Button Tap");
            InstructionsController.CloseHowToPlayOverlay();
        }
    }
}
