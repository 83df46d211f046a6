namespace Entities.Helper
{
    /// <summary>How a glove's sensor hears a Coil Pro's field.</summary>
    public enum CoilSignalStatus
    {
        NoSignal,
        Saturated,
        Uninitialized,
        Ok
    }
}
