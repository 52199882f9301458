using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    /// <summary>
    /// Picks the most columns, up to defaultColumnCount, that still leave at least minSpacing
    /// between cells across the width of mainParent. The vertical spacing is never changed.
    /// </summary>
    [RequireComponent(typeof(GridLayoutGroup))]
    public class DynamicGridSpacing : MonoBehaviour
    {
        [SerializeField] private int defaultColumnCount = 6;
        [SerializeField] private float minSpacing = 55f;
        [SerializeField] private RectTransform mainParent;
        private GridLayoutGroup gridLayout;
        private RectTransform parentRect;

        private void Awake()
        {
            gridLayout = GetComponent<GridLayoutGroup>();
            parentRect = GetComponent<RectTransform>();
        }

        private void Start()
        {
            FixLayout();
        }

        /// <summary>
        /// Each call starts its own coroutine. Call it again whenever the width or cell size
        /// changes.
        /// </summary>
        public void FixLayout()
        {
            StartCoroutine(UpdateLayout());
        }

        private void UpdateSpacing()
        {
            // A defaultColumnCount of zero or less leaves the grid untouched.
            if (gridLayout == null || parentRect == null || defaultColumnCount <= 0)
            {
                return; // Exit early if any critical component is missing
            }

            // Start with default settings
            int columnCount = defaultColumnCount;
            gridLayout.constraintCount = defaultColumnCount;
            // Horizontal spacing is cleared so every pass starts from the same state. The
            // constraint is reset to the default so columns can grow back.
            gridLayout.spacing = new Vector2(0, gridLayout.spacing.y);

            // Get content width and cell dimensions
            float contentWidth = mainParent.rect.width;
            float cellWidth = gridLayout.cellSize.x;

            // Calculate available space after accounting for padding
            float totalPadding = gridLayout.padding.left + gridLayout.padding.right;

            // Calculate total cell space for the default number of columns
            float totalCellSpace = cellWidth * columnCount;

            // Calculate initial horizontal spacing between columns
            float horizontalSpacing = (contentWidth - totalCellSpace - totalPadding) / Mathf.Max(1, columnCount - 1);

            // If spacing is less than minimum, reduce column count and recalculate
            while (horizontalSpacing < minSpacing && columnCount > 1)
            {
                // Example: width 1000, cell 120, padding 40. Six columns give (1000-720-40)/5 =
                // 48, below 55. Five columns give (1000-600-40)/4 = 90.
                columnCount--;
                gridLayout.constraintCount = columnCount;
                totalCellSpace = cellWidth * columnCount;
                // At one column the divisor is clamped to 1 and the loop ends, even if the spacing
                // is still below minSpacing or negative.
                horizontalSpacing = (contentWidth - totalCellSpace - totalPadding) / Mathf.Max(1, columnCount - 1);
            }

            // Apply the final calculated spacing
            gridLayout.spacing = new Vector2(horizontalSpacing, gridLayout.spacing.y);
        }

        private void ResetSpacing()
        {
            gridLayout.spacing = new Vector2(0, gridLayout.spacing.y);
        }

        private void RebuildParentLayout()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(mainParent);
        }

        private IEnumerator UpdateLayout()
        {
            ResetSpacing();

            // Waits a frame so the zero-spacing layout settles before mainParent's width is read.
            yield return new WaitForEndOfFrame();

            UpdateSpacing();

            // Waits again so the new spacing is laid out before the parent rebuild.
            yield return new WaitForEndOfFrame();

            RebuildParentLayout();
        }
    }
}
