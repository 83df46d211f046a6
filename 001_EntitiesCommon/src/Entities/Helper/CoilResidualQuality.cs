namespace Entities.Helper
{
    /// <summary>How well a glove's Coil Pro reading fits the expected field.</summary>
    public enum CoilResidualQuality
    {
        Good,
        Fair,
        Poor,
        Bad
    }
}
