/*
 * Declares a distinct view type whose behavior is all inherited from WaysToPlayView.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Meldaren;

namespace Meldaren.UI
{
    public class TVPlayView : WaysToPlayView
    {
    }
}
