/*
 * Shows one titled category row as a list cell: Init takes a name-to-categories pair, sets the
 * title and starts a coroutine that sets up either a wrapping grid or a horizontally scrolling
 * strip. The categories are populated later, in OnVerticalScrollUpdated, once the title is visible
 * from ViewCamera and the list is still empty. Each population is followed by a deferred layout
 * rebuild.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Meldaren.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UICategoriesRow : MonoBehaviour,  IListCell
{
    public Camera ViewCamera;
    public TMP_Text CategoriesName;
    public UIList Categories;
    private KeyValuePair<string, List<CategoryData>> categories;
    [SerializeField] private RectTransform rect;
    [SerializeField] private RectTransform rootRect;
    [SerializeField] private RectTransform contentRect;
    [SerializeField] private ContentSizeFitter contentSizeFitter;
    [SerializeField] private RectTransform viewportRect;
    [SerializeField] private GridLayoutGroup gridLayout;
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private bool hasGridLayout;
    public bool HasGridLayout { set => hasGridLayout = value; }

    public void Init(System.Object data)
    {
        // Throws if data is not a KeyValuePair<string, List<CategoryData>>.
        categories = (KeyValuePair<string, List<CategoryData>>)data;
        CategoriesName.text = categories.Key;


        if (hasGridLayout)
        {
            // Coroutines are started by name, so renaming SetGridLayout, SetHorizontalLayout or
            // FixLayout breaks these calls without a compile error.
            StartCoroutine("SetGridLayout");
        }
        else
        {
            StartCoroutine("SetHorizontalLayout");
        }
    }

    public void OnVerticalScrollUpdated()
    {
        // The Cells.Count check makes population happen once; later scroll updates leave a filled
        // row alone.
        if (((RectTransform)CategoriesName.transform).IsVisibleFrom(ViewCamera) && Categories.Cells.Count == 0)
        {
            PopulateCategories(categories.Value);
        }
    }

    public Type GetDataType()
    {
        return typeof(List<CategoryData>);
    }

    public void PopulateCategories(List<CategoryData> categories)
    {
        Categories.Populate(new ArrayList(categories), false);
        FixRectLayout();
    }

    /// <summary>
    /// Grid mode uses a flexible constraint, fixes content and viewport to the root width and turns
    /// horizontal scrolling off; the three frame waits let the layout settle before the forced
    /// rebuild.
    /// </summary>
    IEnumerator SetGridLayout()
    {
        gridLayout.constraint = GridLayoutGroup.Constraint.Flexible;
        contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
        contentRect.sizeDelta = new Vector2(rootRect.rect.width, contentRect.sizeDelta.y);
        viewportRect.sizeDelta = new Vector2(rootRect.rect.width, viewportRect.sizeDelta.y);
        scrollRect.horizontal = false;
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
    }

    IEnumerator SetHorizontalLayout()
    {
        gridLayout.constraint = GridLayoutGroup.Constraint.FixedRowCount;
        contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        viewportRect.sizeDelta = new Vector2(rootRect.rect.width, viewportRect.sizeDelta.y);
        scrollRect.horizontal = true;
        gridLayout.spacing = new Vector2(60, 60);
        yield return new WaitForEndOfFrame();
        LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
    }

    IEnumerator FixLayout()
    {
        yield return new WaitForEndOfFrame();
        LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
    }

    public void FixRectLayout()
    {
        StartCoroutine("FixLayout");
    }
}
