namespace Entities.Helper
{
    /// <summary>Which end of a segment a drag moves.</summary>
    public enum ResizeHandlerSide
    {
        Left,
        Right
    }
}
