/*
 * Arranges child rectangles left to right and wraps them into rows, then shifts each row according
 * to fitType: left, centred, right, or spread across the width (Flush). All the work happens in
 * CalculateLayoutInputVertical. A first pass assigns each child a row, an x offset and a slot, and
 * records each row's right edge and entry count in shared lists. A second pass uses those lists to
 * set the final positions. The group then reports its height as the row count times
 * (elementVerticalSize + spacing.y).
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DynamicGridLayoutGroup : LayoutGroup
{
    public Vector2 spacing;

    public FitType fitType;

    [Header("Preferences")]
    [SerializeField] private float elementVerticalSize;

    // Optional Toggle to adjust Childrens width based on their preferred width.
    [SerializeField] private bool enableDynamicChildWidth;
    /// <summary>
    /// One entry per child, in rectChildren order; the second pass reads it with the same index as
    /// rectChildren.
    /// </summary>
    private List<EntryProperties> entries;
    /// <summary>
    /// Right edge of each row: padding.left plus the row's child widths plus one spacing.x per
    /// child, trailing spacing included.
    /// </summary>
    private List<float> rowSize;

    /// <summary>
    /// Number of children in each row; Flush uses it to work out the gap between entries.
    /// </summary>
    private List<int> entriesInRow;

    private class EntryProperties
    {
        public int row;
        public float posX;

        public int posInRow;

        public EntryProperties(int _row, float _posX, int _posInRow)
        {
            row = _row;
            posX = _posX;
            posInRow = _posInRow;
        }
    }

    public enum FitType
    {
        Left, Centre, Right, Flush
    }

    public override void CalculateLayoutInputVertical()
    {
        float width = rectTransform.rect.width;
        float height = rectTransform.rect.height;

        // Running left edge for the next child; it restarts at padding.left on every wrap.
        float x = padding.left;
        int currentColumn = 0;
        int rowCount = 0;

        entries = new List<EntryProperties>();

        rowSize = new List<float>();
        // Row 0 is seeded so the first child can index rowSize and entriesInRow without adding to
        // them first.
        rowSize.Add(0);

        entriesInRow = new List<int>();
        entriesInRow.Add(0);

        for (int i = 0; i < rectChildren.Count; i++)
        {
            RectTransform item = rectChildren[i];
            if (enableDynamicChildWidth)
                item.sizeDelta = new Vector2(LayoutUtility.GetPreferredWidth(item), 20f);

            float childSize = x;
            childSize += item.rect.width;
            childSize += spacing.x;

            // currentColumn is 0 only for the very first child, because a wrap resets it to 1.
            // That child always goes into row 0, however wide it is.
            if (currentColumn == 0)
            {
                entriesInRow[rowCount]++;
                currentColumn++;
            }
            else if (childSize + padding.right < width)
            {
                currentColumn++;
                entriesInRow[rowCount]++;
            }
            else
            {
                rowCount++;
                currentColumn = 1;
                entriesInRow.Add(1);
                x = padding.left;
                childSize = x;
                childSize += item.rect.width;
                childSize += spacing.x;
            }

            // Grows rowSize so index rowCount exists; the next line overwrites the value.
            if (rowCount == rowSize.Count)
            {
                rowSize.Add(-padding.left);
            }
            rowSize[rowCount] = childSize;

            // posX is measured from padding.left. posInRow is zero-based, so the first child in a
            // row gets slot 0.
            entries.Add(new EntryProperties(rowCount, x - padding.left, currentColumn - 1));

            x = childSize;

            // Interim placement only; the second loop sets the final x and y for each of the four
            // fit types.
            SetChildAlongAxis(item, 0, x);
            SetChildAlongAxis(item, 1, rowCount * (item.rect.height + spacing.y) + padding.top);


        }

        for (int i = 0; i < rectChildren.Count; i++)
        {
            RectTransform item = rectChildren[i];
            float offset;

            switch (fitType)
            {
                case FitType.Left:
                    SetChildAlongAxis(item, 0, entries[i].posX + padding.left);
                    SetChildAlongAxis(item, 1, entries[i].row * (item.rect.height + spacing.y) + padding.top);
                    break;

                case FitType.Centre:
                    // Centre splits the unused width evenly. Example: width 300, rowSize 220 gives
                    // offset 40, so the first child lands at 0 + 10 - 10 + 40 = 40.
                    offset = (width - rowSize[entries[i].row]) / 2;
                    SetChildAlongAxis(item, 0, entries[i].posX + padding.left - padding.right + offset);
                    SetChildAlongAxis(item, 1, entries[i].row * (item.rect.height + spacing.y) + padding.top);
                    break;
                case FitType.Right:
                    // Right shifts the row by the full unused width. With width 300 and rowSize
                    // 220 the offset is 80, so the first child lands at 90.
                    offset = width - rowSize[entries[i].row];
                    SetChildAlongAxis(item, 0, entries[i].posX + padding.left + offset);
                    SetChildAlongAxis(item, 1, entries[i].row * (item.rect.height + spacing.y) + padding.top);
                    break;

                case FitType.Flush:
                    int rowEntries = entriesInRow[entries[i].row];
                    // Flush spreads the unused width over the gaps between entries, and each slot
                    // moves by offset times posInRow. Two entries with 80 spare give an offset of
                    // 80 for the second child. A single-entry row gets 0, which avoids dividing by
                    // zero and leaves it left-aligned.
                    offset = rowEntries > 1 ? (width - rowSize[entries[i].row]) / (rowEntries - 1) : 0f;
                    SetChildAlongAxis(item, 0, entries[i].posX + padding.left + offset * entries[i].posInRow);
                    SetChildAlongAxis(item, 1, entries[i].row * (item.rect.height + spacing.y) + padding.top);
                    break;
            }
        }

        // The height comes from elementVerticalSize, not from the children's actual heights.
        // rowSize.Count equals the number of rows.
        float min_height = rowSize.Count * elementVerticalSize + spacing.y * rowSize.Count;

        // Sets the min and preferred height to the same value, with no flexible height, on axis 1
        // (vertical).
        SetLayoutInputForAxis(min_height, min_height, 0, 1);

        // Marks this layout for another rebuild so parents pick up the new height.
        SetDirty();
    }

    /// <summary>
    /// Left empty because positions are already set during CalculateLayoutInputVertical.
    /// </summary>
    public override void SetLayoutHorizontal()
    {
        //Nothing here
    }

    public override void SetLayoutVertical()
    {
        //Nothing here
    }

}
