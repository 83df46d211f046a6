namespace Studio2.Scripts.Models.Sources.Graph
{
    /// <summary>
    /// What a graph drawer paints: columns of values over the drawer's width. <see cref="RefreshID"/> changes whenever
    /// the values change, so that a drawer knows to paint again.
    /// </summary>
    public interface IRelativeBrush
    {
        uint RefreshID();

        /// <summary>The height of column <paramref name="index"/> at a relative position (0 to 1) across the drawer.</summary>
        float GetColumnHeight(uint index, float xPercentage);
    }
}
