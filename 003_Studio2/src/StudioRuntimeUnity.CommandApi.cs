using System;
using System.Net;
using System.Threading.Tasks;
using StudioRuntimes.CommandApi;
using Logger = Entities.Abstractions.Helper.Logger;

/// <summary>
/// The Command API's part of the runtime: its listener on 127.0.0.1 at the prefs' port, from the start until the
/// application quits.
/// </summary>
public partial class StudioRuntimeUnity
{
    private static CommandApiListener s_commandApi;

    /// <summary>
    /// Starts the Command API listener (an earlier one stops) at the prefs' commandApiPort, checking each request against
    /// the prefs' commandApiKey and handing it to the scene manager's open scene. A port in use is logged, the start goes on.
    /// </summary>
    public static void StartCommandApi()
    {
        StopCommandApi();
        int port = playerPrefs.studioSettingsOptions.commandApiPort;
        try
        {
            s_commandApi = new CommandApiListener(port, () => playerPrefs.studioSettingsOptions.commandApiKey, sceneManager);
        }
        catch (HttpListenerException exception)
        {
            Logger.GetLogger<CommandApiListener>().Error(exception, "The Command API could not listen on port {Port}", port);
        }
        onApplicationExit -= StopCommandApiOnExit;
        onApplicationExit += StopCommandApiOnExit;
    }

    /// <summary>Stops the Command API listener, if one runs.</summary>
    public static void StopCommandApi()
    {
        s_commandApi?.Dispose();
        s_commandApi = null;
    }

    private static Task StopCommandApiOnExit(object sender, EventArgs e)
    {
        StopCommandApi();
        return Task.CompletedTask;
    }
}
