/*
 * Holds a parent rect, an aspect-ratio fitter and an image, and exposes MatchSize in the context
 * menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIQuestionImage : MonoBehaviour
{
    private const float maxDistortion = 0.1f;

    public RectTransform ParentRect;
    public AspectRatioFitter AspectRatioFitter;
    public Image Image;

    [ContextMenu("MatchSize")]
    public void MatchSize()
{
}
}
