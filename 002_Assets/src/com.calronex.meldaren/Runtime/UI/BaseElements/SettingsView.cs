/*
 * Base view that manages a sound settings button. The button turns grey whenever the view appears
 * and whenever the shared overlay raises OnHide, and orange when the overlay is opened from here.
 * The OnHide handler is added on appearing; on disappearing the overlay is hidden first and then
 * the handler is removed.
 */
using I2.Loc;
using Meldaren.UI;
using UIToolkit.UI;
using UnityEngine;
using UnityEngine.UI;

public class SettingsView : UIView
{
    #region Sound Settings Fields

    [Header("Sound Settings Fields")]
    [SerializeField] private Image settingsButton;
    [SerializeField] private Sprite greySettingsIcon;
    [SerializeField] private Sprite orangeSettingsIcon;
    [SerializeField] private UISegue segueToSoundSettings;

    #endregion

    public override void ViewWillAppear(UIView sourceView = null)
    {
        base.ViewWillAppear(sourceView);
        settingsButton.sprite = greySettingsIcon;
        SoundSettingsOverlayView.Instance.OnHide += OnHide;
    }

    public override void ViewWillDissappear()
    {
        base.ViewWillDissappear();
        HideSoundSettings();
        SoundSettingsOverlayView.Instance.OnHide -= OnHide;
    }

    void OnHide()
    {
        settingsButton.sprite = greySettingsIcon;
    }

    public void ShowSoundSettings()
    {
        segueToSoundSettings.Perform();
        settingsButton.sprite = orangeSettingsIcon;
    }

    void HideSoundSettings()
    {
        SoundSettingsOverlayView.Instance.Hide();
    }
}
