using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using StudioRuntimes;
using StudioRuntimes.Managers;

/// <summary>
/// Telemetry's part of the runtime: the default properties of usage events, and the scene-closed and application-exit
/// events that end the live production metrics still running.
/// </summary>
public partial class StudioRuntimeUnity
{
    private static readonly TimeSpan s_applicationExitTimeout = TimeSpan.FromSeconds(5);

    private static string s_defaultEventProperties;

    /// <summary>Raised with a scene that is closing, while its data is still there.</summary>
    public static event EventHandler<IStudioScene> onSceneClosed;

    /// <summary>Raised when the application quits; the handlers' tasks (posting what they measured) are awaited, for a while.</summary>
    public static event Func<object, EventArgs, Task> onApplicationExit;

    /// <summary>Keeps the properties (as JSON) every usage event carries: platform, build, machine.</summary>
    public static void SetDefaultEventProperties(string eventPropertiesJson)
    {
        s_defaultEventProperties = eventPropertiesJson;
    }

    /// <summary>A new dictionary of the default event properties (empty before the tracking manager set them).</summary>
    public static Dictionary<string, object> GetDefaultEventProperties()
    {
        return s_defaultEventProperties == null
            ? new Dictionary<string, object>()
            : JsonConvert.DeserializeObject<Dictionary<string, object>>(s_defaultEventProperties);
    }

    /// <summary>Raises <see cref="onSceneClosed"/> for each scene the scene manager closes.</summary>
    public static void RaiseSceneClosedFor(ISceneManager sceneManager)
    {
        IStudioScene openScene = null;
        sceneManager.onSceneLoaded += (_, scene) => openScene = scene;
        sceneManager.onSceneUnloaded += (sender, sceneId) =>
        {
            var closedScene = openScene;
            if (closedScene == null || closedScene.sceneId.Value != sceneId)
                return;

            openScene = null;
            onSceneClosed?.Invoke(sender, closedScene);
        };
    }

    /// <summary>Raises <see cref="onApplicationExit"/>; the returned task ends when every handler's task has.</summary>
    public static Task RaiseApplicationExit()
    {
        var handlers = onApplicationExit?.GetInvocationList().Cast<Func<object, EventArgs, Task>>() ?? Enumerable.Empty<Func<object, EventArgs, Task>>();
        return Task.WhenAll(handlers.Select(handler => handler(null, EventArgs.Empty)).ToArray());
    }

    /// <summary>At quit the preferences are saved (edits that did not save them themselves are kept) and the exit is raised.</summary>
    private void OnApplicationQuit()
    {
        playerPrefs?.Save();
        // off the main thread: the handlers' awaits would otherwise wait for frames that the quit ends
        Task.Run(RaiseApplicationExit).Wait(s_applicationExitTimeout);
    }
}
