/*
 * Declares a distinct view type whose behavior is all inherited from WaysToPlayView.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Meldaren.UI
{
    public class TablePlayView : WaysToPlayView
    {
    }
}
