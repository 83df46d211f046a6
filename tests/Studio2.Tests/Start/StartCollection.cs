using Xunit;

namespace Studio2.Tests.Start
{
    /// <summary>
    /// The start's tests change the process's settings and run the Unity stand-in's frame loop: they run alone.
    /// </summary>
    [CollectionDefinition("Start", DisableParallelization = true)]
    public class StartCollection
    {
    }
}
