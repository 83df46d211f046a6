/*
 * Runs the studio's startup sequence. Start hooks scene-load logging and launches
 * StartupCoroutine. The coroutine loads the settings files through EnvConfig and shows the splash
 * screen. It then checks for a newer build, and quits if an installer was started. After that it
 * initializes the runtime and the profiler viewer, loads the scenes, tracks a start event and
 * fades the splash out. Each async task is awaited by polling IsCompleted with WaitUntil, and
 * ProgressLog mirrors every step to both the splash and the logger.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.UI;
using Entities.Abstractions.Helper;
using GarmeDor.models;
using GarmeDor.models.auth;
using Jalvorix.Configuration;
using Serilog;
using Studio2.Scripts;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Views.Splash;
using StudioRuntimes;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainInitializer : MonoBehaviour
{
    #region Members
    [Header("References")]
    [SerializeField] private LoadAllScenes _sceneLoader;
    [SerializeField] private StudioRuntimeUnity _runtimeUnity;
    [SerializeField] private JalvorixProfilerViewer _rokoProfilerViewer;
    [SerializeField] private SplashScreen _splashScreen;
    private Serilog.ILogger _logger;
    #endregion

    #region Methods

    private void Start()
    {
        // The logger must exist before the scene-load handler or the coroutine call ProgressLog,
        // which writes to it.
        _logger = Entities.Abstractions.Helper.Logger.GetLogger<MainInitializer>().WithUnityContext(this);

        // The subscription is to a static event, so OnDestroy removes it to stop calls into a
        // destroyed component.
        SceneManager.sceneLoaded += SceneManager_sceneLoaded;
        StartCoroutine(StartupCoroutine());
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
    }

    private void SceneManager_sceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        ProgressLog($"Loaded {scene.name} {loadSceneMode}");
    }

    /// <summary>
    /// Example: 512 of 2048 bytes gives 0.25 * 100 = 25. The int cast truncates, so 99.9 reports as
    /// 99.
    /// </summary>
    private int GetProgressPercentage(float currentBytes, float totalBytes)
    {
        return (int)((currentBytes / totalBytes) * 100f);
    }

    private async Task<bool> ProcessStudioVersion(ISettings settings)
    {
        bool defaultValue = false;
        // A missing setting falls back to false, which leaves checks on. Disabling only turns on
        // the spinner and reports that no install started.
        var disableUpdateChecks = settings.GetValue("StudioUpdater:DisableVersionChecks", defaultValue);
        if (disableUpdateChecks)
        {
            _splashScreen.SetShowLoadingSpinner(true);
            return false;
        }

        // Studio2Environment.environment is read here after EnvConfig has configured it. Reading
        // it earlier would lock in the default and make ConfigureStudioEnvironment throw.
        var updater = new StudioUpdater(settings,
            BuildVersionFileReader.Version,
            Studio2Platform.Platform, Studio2Environment.environment);
        _splashScreen.SetStatusMessage("Checking for new versions");
        var versionInfo = await updater.GetVersionInfoAsync();

        // With nothing to download, the method returns false and startup carries on with the
        // current build.
        if (versionInfo.UpdateType == UpdateType.None) return false;

        _splashScreen.SetStatusMessage($"Downloading Jalvorix Studio <b>{versionInfo.Version}</b>");
        _splashScreen.SetShowProgressBar(true);
        var lastPercentage = 0;
        // Reports without a total length are ignored. The splash is touched only when the whole
        // percentage changes, so many small reads within one percent cause a single UI call.
        var progress = new Progress<DownloadProgress>(p =>
        {
            if (!p.TotalLength.HasValue) return;

            var percentage = GetProgressPercentage(p.BytesRead, p.TotalLength.Value);
            if (lastPercentage == percentage) return;
            _splashScreen.SetProgressPercentage(percentage);
            lastPercentage = percentage;
        });
        var pathToInstaller = (await updater.DownloadInstallerAsync(versionInfo, progress));
        _splashScreen.SetShowProgressBar(false);
        // An empty or whitespace path counts as a failed download, and startup continues on the
        // current build.
        if (string.IsNullOrWhiteSpace(pathToInstaller)) return false;

        _splashScreen.SetStatusMessage($"Installing Jalvorix Studio <b>{versionInfo.Version}</b>");
        // Returning true after starting the installer makes StartupCoroutine quit the application.
        updater.StartInstallation(pathToInstaller);

        return true;
    }

    private IEnumerator StartupCoroutine()
    {
        ProgressLog("STARTING");

        // Screen and OS details are captured here and handed to the runtime's Initialize.
        var systemInfo = new Studio2.Scripts.Managers.SystemInfo
        {
            OperatingSystem = UnityEngine.SystemInfo.operatingSystem,
            CurrentResolutionWidth = Screen.currentResolution.width,
            CurrentResolutionHeight = Screen.currentResolution.height,
            Dpi = Screen.dpi
        };

        // Must run before the version check, which reads SettingsManager.Current and the
        // configured environment. The returned per-environment folder becomes the runtime's
        // persistent data path.
        var persistentDataPath = EnvConfig();

        _splashScreen.Initialize(BuildVersionFileReader.EnvironmentVersion);
        _splashScreen.Show();

        // Waits one frame before the version check begins.
        yield return null;

        var processStudioVersionTask = ProcessStudioVersion(SettingsManager.Current);
        // WaitUntil polls each frame and resumes once the task has ended, whether it succeeded or
        // faulted.
        yield return new WaitUntil(() => processStudioVersionTask.IsCompleted);

        // A failed version check is only logged, and startup goes on.
        if (processStudioVersionTask.IsFaulted)
        {
            ProgressLog($"An error occurred while checking for studio version. {processStudioVersionTask.Exception}");
        }
        else if (processStudioVersionTask.Result)
        {
            Application.Quit();
            yield break;
        }

        ProgressLog($"StudioRuntimeUnity Init start");
        var runtimeInitTask = _runtimeUnity.Initialize(systemInfo, persistentDataPath);
        yield return new WaitUntil(() => runtimeInitTask.IsCompleted);

        // A runtime failure ends the coroutine. The splash stays up with the error text, and no
        // later step runs.
        if (runtimeInitTask.IsFaulted)
        {
            if (runtimeInitTask.Exception is not null)
            {
                _splashScreen.AddProgressExceptionText(runtimeInitTask.Exception.Message);
                _logger.Error(runtimeInitTask.Exception, "Error initializing Runtime");
                Debug.LogError(runtimeInitTask.Exception);
            }
            else
            {
                _splashScreen.AddProgressExceptionText("Error initializing Runtime");
                _logger.Error("Error initializing Runtime");
                Debug.LogError("Error initializing Runtime");
            }

            yield break;
        }

        ProgressLog($"StudioRuntimeUnity Init end");

        ProgressLog("JalvorixProfilerViewer Init start");
        // A profiler viewer failure is reported but does not stop startup.
        try
        {
            _rokoProfilerViewer.Initialize(_runtimeUnity);
        }
        catch (Exception ex)
        {
            _splashScreen.AddProgressExceptionText(ex.ToString());
            _logger.Error(ex, "Error initializing Profiler Viewer");
            Debug.LogError(ex);
        }

        ProgressLog("JalvorixProfilerViewer Init end");

        ProgressLog("LoadScenes start");
        // The coroutine waits on what LoadScenesAsync returns before logging the end.
        yield return _sceneLoader.LoadScenesAsync();
        ProgressLog("LoadScenes end");

        // The start event is tracked only after the runtime is up and the scenes have loaded.
        StudioRuntimeUnity.mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.STUDIO_STARTED);

        yield return _splashScreen.FadeOut();

        ProgressLog($"INITIALIZATION COMPLETE");
    }

    private string EnvConfig()
    {
        // Files are added in order: the base file, a streaming-assets local file, and then a
        // per-environment local file. The environment must be configured from the first two,
        // because the third path is built from it.
        SettingsManager.AddFile(System.IO.Path.Combine(Application.streamingAssetsPath, "settings.json"), false);
        SettingsManager.AddFile(System.IO.Path.Combine(Application.streamingAssetsPath, "settings.local.json"), true);
        Studio2Environment.ConfigureStudioEnvironment(SettingsManager.Current);
        
        // Example: environment Production gives <persistentDataPath>/Production.
        var logDirectoryPath = System.IO.Path.Combine(Application.persistentDataPath, Studio2Environment.environment.ToString());
        SettingsManager.AddFile(System.IO.Path.Combine(logDirectoryPath, "settings.local.json"), true);
        
        // Flags are read after all three files are added, so overrides in the per-environment file
        // apply.
        Entities.Helper.FeatureFlags.NewSyncingFramework.SetEnabled(SettingsManager.Current);
        Entities.Helper.FeatureFlags.TeamSharedScenes.SetEnabled(SettingsManager.Current);
        Entities.Helper.FeatureFlags.EntitiesResilience.SetEnabled(SettingsManager.Current);

        return logDirectoryPath;
    }

    private void ProgressLog(string eventToLog)
    {
        _splashScreen.AddProgressText(eventToLog);
        _logger.Verbose(eventToLog);
    }

    #endregion
}
