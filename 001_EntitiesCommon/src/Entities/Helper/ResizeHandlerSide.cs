namespace Entities.Helper
{
    /// <summary>Which end of a segment a drag moves; <see cref="Both"/> when the whole segment is dragged.</summary>
    public enum ResizeHandlerSide
    {
        Left,
        Right,
        Both
    }
}
