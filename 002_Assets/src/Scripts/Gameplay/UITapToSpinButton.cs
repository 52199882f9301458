/*
 * Forwards each OnFlashEvent call to OnFlash subscribers; with none, nothing happens.
 */
using UnityEngine;
using System;

public class UITapToSpinButton : MonoBehaviour
{
    public Action OnFlash;

    public void OnFlashEvent()
    {
        OnFlash?.Invoke();
    }
}
