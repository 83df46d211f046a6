using GarmeDor.util;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;

/// <summary>The usage tracking of the runtime: the tracking manager every usage event goes through.</summary>
public partial class StudioRuntimeUnity
{
    public static IStudioMixPanelTrackingManager mixPanelTrackingManager { get; private set; }

    /// <summary>
    /// Creates the tracking manager (events are sent as this machine's client) with the base properties of the
    /// machine, and registers it for injection.
    /// </summary>
    static partial void StartUsageTracking(SystemInfo systemInfo)
    {
        mixPanelTrackingManager = new StudioMixPanelTrackingManager(MacAddress.GetMostReliableMAC());
        mixPanelTrackingManager.Initialize(systemInfo);
        DependencySolver.Register(StudioInjectionKey.IMixPanelTrackingManager, mixPanelTrackingManager);
    }
}
