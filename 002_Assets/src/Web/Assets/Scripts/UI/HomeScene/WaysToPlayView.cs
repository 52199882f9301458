/*
 * Presents the play-mode screen of the home scene and keeps its gallery and layout in step. On
 * appear it subscribes to link taps, language changes and thumbnail taps, and on disappear it
 * removes the same subscriptions, so each show/hide cycle leaves exactly one handler of each kind
 * attached. The thumbnails act as a single-selection gallery whose chosen sprite fills the main
 * image. Layout rebuilds run in coroutines after end of frame, so they measure content that has
 * already been laid out. Each play-mode button plays the tap sound and then performs its segue.
 */
using System.Collections;
using System.Collections.Generic;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
public class WaysToPlayView : HomeBaseView
{
    [SerializeField] private RectTransform buttonsContentRect;
    [SerializeField] private RectTransform tabButtonsRect;
    [SerializeField] private Image mainImage;
    [SerializeField] private Sprite mainSprite;
    [SerializeField] private UIHomeHeader homeHeader;
    
    [SerializeField] private UISegue segueToTVPlay;
    [SerializeField] private UISegue segueToTablePlay;
    [SerializeField] private UISegue segueToRemotePlay;
    [SerializeField] private UISegue segueToTravelPlay;
    [SerializeField] private LinkOpener linkOpener;

    [SerializeField] private List<UIThumbnail> thumbnails;

    public override void ViewWillAppear(UIView sourceView = null)
    {
        base.ViewWillAppear(sourceView);
        if (linkOpener != null) {
            this.linkOpener.onLinkTapped += this.OnSelected;
        }

        // The sprite set here stays visible only when the thumbnail list is empty, because a
        // non-empty list replaces it with the first thumbnail's sprite below.
        if (mainImage != null)
        {
            mainImage.sprite = mainSprite;
        }

        // The button content is rebuilt after one frame and the tab buttons after two.
        StartCoroutine(FixTabButtons());
        StartCoroutine(FixButtonContent());

        SettingsModel.OnLanguageUpdated += OnLanguageUpdated;

        if (thumbnails.Count > 0)
        {
            // Every thumbnail is deselected and subscribed first, so that exactly one is selected
            // afterwards.
            foreach (var thumbnail in thumbnails)
            {
                thumbnail.SetState(false);
                thumbnail.OnTapped += OnTapped;
            }
            // The first thumbnail is the default selection each time the view appears.
            mainImage.sprite = thumbnails[0].Sprite;
            thumbnails[0].SetState(true);
        }

        homeHeader.Init();
    }

    public override void ViewWillDissappear()
    {
        base.ViewWillDissappear();

        if (linkOpener != null) {
            this.linkOpener.onLinkTapped -= this.OnSelected;
        }

        SettingsModel.OnLanguageUpdated -= OnLanguageUpdated;

        if (thumbnails.Count > 0)
        {
            foreach (var thumbnail in thumbnails)
            {
                // Without this removal, each later appearance would add another handler, and one
                // tap would run OnTapped several times.
                thumbnail.OnTapped -= OnTapped;
            }
        }
    }

    private void OnTapped(UIThumbnail thumbnail)
    {
        AudioController.PlaySound("Button Tap");
        // Clearing every state before selecting the tapped thumbnail keeps only one highlighted.
        foreach (var item in thumbnails)
        {
            item.SetState(false);
        }
        thumbnails.Find(t =>
        {
            return t == thumbnail;
        }).SetState(true);
        mainImage.sprite = thumbnail.Sprite;
    }

    /// <summary>
    /// Translated labels can change width, so a language change re-runs the delayed tab-button
    /// rebuild. The string argument is not used.
    /// </summary>
    private void OnLanguageUpdated(string obj)
    {
        StartCoroutine(FixTabButtons());
    }

    public void ButtonTVPlayTapped()
    {
        AudioController.PlaySound("Button Tap");
        segueToTVPlay.Perform();
    }

    public void ButtonTablePlayTapped()
    {
        AudioController.PlaySound("Button Tap");
        segueToTablePlay.Perform();
    }

    public void ButtonRemotePlayTapped()
    {
        AudioController.PlaySound("Button Tap");
        segueToRemotePlay.Perform();
    }

    public void ButtonTravelPlayTapped()
    {
        AudioController.PlaySound("Button Tap");
        segueToTravelPlay.Perform();
    }

    public void ButtonHomeTapped()
    {
        AudioController.PlaySound("Button Tap");
        segueToHomeView.Perform();
    }

    private IEnumerator FixButtonContent()
    {
        yield return new WaitForEndOfFrame();
        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(buttonsContentRect);
    }

    /// <summary>
    /// Waits two frames before rebuilding the tab buttons. The null check lets views without a tab
    /// bar skip the rebuild.
    /// </summary>
    private IEnumerator FixTabButtons()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        if(tabButtonsRect != null)
        {
            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(tabButtonsRect);
        }
    }
}
}
