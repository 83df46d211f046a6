using Xunit;

// The Unity stand-in's frame loop, StudioRuntimeUnity's statics and the backend address are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
