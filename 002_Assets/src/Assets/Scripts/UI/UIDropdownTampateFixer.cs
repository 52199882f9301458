/*
 * After the layout settles, sets this rect's height to the content height capped at height:
 * content 300 with height 500 gives 300, and content 800 gives 500.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;


public class UIDropdownTampateFixer : MonoBehaviour
{
    [SerializeField] private RectTransform rect;
    [SerializeField] private RectTransform contentRect;
    [SerializeField] private float height;





    void Start()
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(contentRect);
        StartCoroutine(FixLayout());
    }

    private IEnumerator FixLayout()
    {
        // Two frame waits give the content time to resize first.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        if (contentRect.sizeDelta.y < height)
        {
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, contentRect.sizeDelta.y);
        } else
        {
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, height);
        }
    }
}
