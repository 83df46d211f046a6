using GarmeDor.util;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;

/// <summary>The usage tracking of the runtime (the tracking manager every usage event goes through) and the managers built on it.</summary>
public partial class StudioRuntimeUnity
{
    public static IStudioMixPanelTrackingManager mixPanelTrackingManager { get; private set; }

    /// <summary>The selected team's actor presets, tracked through the usage tracking.</summary>
    public static ActorProfilePresetsManager actorProfilePresetsManager { get; private set; }

    /// <summary>
    /// Creates the tracking manager (events are sent as this machine's client) with the base properties of the
    /// machine, and registers it for injection.
    /// </summary>
    static partial void StartUsageTracking(SystemInfo systemInfo)
    {
        mixPanelTrackingManager = new StudioMixPanelTrackingManager(MacAddress.GetMostReliableMAC());
        mixPanelTrackingManager.Initialize(systemInfo);
        DependencySolver.Register(StudioInjectionKey.IMixPanelTrackingManager, mixPanelTrackingManager);
        actorProfilePresetsManager = new ActorProfilePresetsManager(mixPanelTrackingManager);
    }
}
