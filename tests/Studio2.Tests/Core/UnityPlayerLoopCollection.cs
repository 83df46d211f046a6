using Xunit;

namespace Studio2.Tests.Core
{
    /// <summary>
    /// Tests that run frames of the Unity stand-in's global frame loop and check what ran in them: they run alone, so
    /// no other test's frames run their queued work.
    /// </summary>
    [CollectionDefinition("UnityPlayerLoop", DisableParallelization = true)]
    public class UnityPlayerLoopCollection
    {
    }
}
