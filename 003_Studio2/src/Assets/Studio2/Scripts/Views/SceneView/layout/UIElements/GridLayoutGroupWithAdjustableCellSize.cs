/*
 * Adds public setters to the standard grid layout for cell size and spacing, plus square variants
 * that apply one value to both axes.
 */
using UnityEngine;
using UnityEngine.UI;

public class GridLayoutGroupWithAdjustableCellSize : GridLayoutGroup
{
    public void SetCellSizeSquare(float newSideSize)
    {
        SetCellSize(new Vector2(newSideSize, newSideSize));
    }

    public void SetCellSpacingSquare(float newCellSpacing)
    {
        SetCellSpacing(new Vector2(newCellSpacing, newCellSpacing));
    }

    public void SetCellSize(Vector2 newSize)
    {
        cellSize = newSize;
    }

    public void SetCellSpacing(Vector2 newSpacing)
    {
        spacing = newSpacing;
    }
}
