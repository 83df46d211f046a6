using System.ComponentModel;

namespace Entities.Helper
{
    /// <summary>How a glove's sensor hears a Coil Pro's field.</summary>
    public enum CoilSignalStatus
    {
        [Description("No signal")] NoSignal,
        Saturated,
        Uninitialized,
        Ok
    }
}
