using Xunit;

namespace Studio2.Tests.UI
{
    /// <summary>
    /// The UI tests host components on the Unity stand-in and run its frame loop: they run alone.
    /// </summary>
    [CollectionDefinition("UI", DisableParallelization = true)]
    public class UICollection
    {
    }
}
