using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using DorvaTix.Profilers;
using GarmeDor;
using Jalvorix.Configuration;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.LiveProductionMetrics;
using Studio2.Scripts.Managers;
using TaskManagement;
using TaskManagement.Schedulers;
using UnityEngine;

/// <summary>
/// The start's part of the runtime: Initialize, the application's log messages for the profilers, and the export scheduler.
/// </summary>
public partial class StudioRuntimeUnity : ILogMessageReceiver
{
    /// <summary>
    /// Creates the runtime services, called once by MainInitializer at start with the machine's description (for the
    /// usage tracking) and the environment's folder under the persistent data path.
    /// </summary>
    public async Task Initialize(Studio2.Scripts.Managers.SystemInfo systemInfo, string persistentDataPath)
    {
        // Each area's services, in the order they depend on each other (the areas add their lines here).
        StudioRuntimeUnity.persistentDataPath = persistentDataPath;
        LoadPlayerPrefs();
        await StartDeviceServices();
        StartUsageTracking(systemInfo);
        var openApplicationMetric = LiveProductionMetricFactory.InitiateNewOpenApplicationMetric();
        var logCountMetric = LiveProductionMetricFactory.InitiateNewLogCountMetric(this);
        StartSceneServices();
        RaiseSceneClosedFor(sceneManager);
        StartCommandApi();
        InitializeTeamServices(Studio2Environment.environment, SettingsManager.Current,
            new RmpPublicApi(Entities.Abstractions.Helper.Logger.GetLogger(), Studio2Environment.environment));
        var internetConnectivityMetric = LiveProductionMetricFactory.InitiateNewInternetConnectivityMetric(s_internetConnectivityManager);
        onApplicationExit += (_, _) => Task.WhenAll(logCountMetric.CompleteAndPost(), internetConnectivityMetric.FinishInternetConnectivityEvent());
        exceptionManager = new ExceptionManager(sceneManager, StudioUIManager.config.selectedProject);
        s_loginAPI.onUserLoginSuccess += (_, _) => exceptionManager.UpdateLoggedInUserID(activeUser.userId);
        s_teamAPI.onTeamChanged += (_, e) => exceptionManager.UpdateSelectedTeamID(e.Team?.team_id);
        DependencySolver.Register(StudioInjectionKey.IInputPairingManager, new InputPairingManager(mixPanelTrackingManager, s_CommercialManager));
        try
        {
            await SignInAndLoadTeamData();
        }
        catch (Exception exception)
        {
            await openApplicationMetric.Failed(exception);
            throw;
        }
        var team = s_teamAPI.selectedTeam;
        int teamUserCount = new[] { team.rmp_owners, team.rmp_billing_admins, team.rmp_members, team.rmp_creators, team.rmp_viewers }
            .SelectMany(users => users).Distinct().Count();
        _ = openApplicationMetric.Succeeded(s_teamAPI.rootData.teams.Count, teamUserCount,
            s_dashboardAPI.dashboardData.projects.Count, sceneManager.activeSceneId == null ? 0 : 1);
    }

    /// <summary>Usage tracking's start: the tracking manager and the managers built on it (StudioRuntimeUnity.Unblock.cs).</summary>
    static partial void StartUsageTracking(Studio2.Scripts.Managers.SystemInfo systemInfo);
    /// <summary>Keeps the crash reports' metadata (user, team, project, scene, environment) as they change.</summary>
    public static ExceptionManager exceptionManager { get; private set; }


    private static readonly Lazy<QueueTaskScheduler> s_exportScheduler = new Lazy<QueueTaskScheduler>(
        () => new QueueTaskScheduler(Entities.Abstractions.Helper.Logger.GetLogger<QueueTaskScheduler>()));

    /// <summary>
    /// The scheduler that runs exports one after another on its worker thread.
    /// </summary>
    public static ITaskScheduler GetExportScheduler()
    {
        return s_exportScheduler.Value;
    }

    public IDisposable RegisterMessageReceiver(Action<string, string, LogType> action)
    {
        Application.LogCallback callback = (message, stackTrace, type) => action(message, stackTrace, type);
        Application.logMessageReceivedThreaded += callback;
        return Disposable.Create(() => Application.logMessageReceivedThreaded -= callback);
    }
}
