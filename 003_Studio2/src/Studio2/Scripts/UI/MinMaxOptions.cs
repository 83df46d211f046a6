namespace Studio2.Scripts.UI
{
    /// <summary>
    /// Which end of a range a binding sets.
    /// </summary>
    public enum MinMaxOptions
    {
        Min,
        Max,
    }
}
