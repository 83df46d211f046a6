using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Algolia.Search.Clients;
using Amazon.CognitoIdentityProvider;
using Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard.MotionLibrary;
using Entities.Character.Humanoid;
using GarmeDor;
using GarmeDor.models;
using GarmeDor.models.auth;
using GarmeDor.models.ValueObjects;
using Jalvorix.Configuration;
using Jalvorix.Smartsuit.Studio;
using JalvorixSession;
using JalvorixSession.Interfaces;
using JalvorixSession.models;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.FilteredEventLists;
using StudioRuntimes.Analytics;
using StudioRuntimes.FileAPI.Dashboard;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Login;
using StudioRuntimes.Managers;
using UnityEngine;
using Logger = Entities.Abstractions.Helper.Logger;

/// <summary>The team services: sign-in, teams, the dashboard's projects and scenes, commerce, connectivity, sync and the motion library.</summary>
public partial class StudioRuntimeUnity
{
    private const float CONNECTIVITY_CHECK_INTERVAL_SECONDS = 5f;

    private static EventHandler s_onTeamDataLoaded;
    private static bool s_isTeamDataLoaded;

    /// <summary>
    /// Raised when the selected team's data (members, licence, projects and scenes, library) has been loaded; a handler
    /// added once it is loaded is called on the next frame, once the scene of the panel that woke after the sign-in is
    /// awake, if it is still added then.
    /// </summary>
    public static event EventHandler onTeamDataLoaded
    {
        add
        {
            s_onTeamDataLoaded += value;
            if (s_isTeamDataLoaded)
            {
                AsyncThread.RunOnMainThreadIfStillAdded(() => s_onTeamDataLoaded, value, () => value(null, EventArgs.Empty));
            }
        }
        remove => s_onTeamDataLoaded -= value;
    }

    private static LoginAPI s_loginAPI;
    private static TeamAPI s_teamAPI;
    private static DashboardAPI s_dashboardAPI;
    private static CommercialManager s_commercialManager;
    private static InternetConnectivityManager s_internetConnectivityManager;
    private static RmpApi s_rmpApi;
    private static AuthEnvironment s_environment;

    public static ILoginAPI loginAPI => s_loginAPI;
    public static ITeamAPI teamAPI => s_teamAPI;
    public static IDashboardAPI dashboardAPI => s_dashboardAPI;
    public static ICommercialManager s_CommercialManager => s_commercialManager;
    public static IInternetConnectivityManager internetConnectivityManager => s_internetConnectivityManager;
    public static ISyncFrameworkManager syncFrameworkManager { get; private set; }
    public static IMotionLibraryManager motionLibraryManager { get; private set; }
    public static MixpanelEventPublisher mixpanelEventPublisher { get; private set; }

    public static StudioUser activeUser => s_loginAPI?.user;
    public static TeamId selectedTeamId => s_teamAPI?.selectedTeamId;

    /// <summary>
    /// Creates the team services against the environment's backend APIs and registers them for injection. The
    /// sign-in service signs in the local user the settings name ("LocalUser.*"), whom the list rules are then told; usage
    /// events go through the public API.
    /// </summary>
    public static void InitializeTeamServices(AuthEnvironment environment, ISettings settings, IPublicApi publicApi)
    {
        s_environment = environment;
        s_isTeamDataLoaded = false;
        var logger = Logger.GetLogger();
        var rmpApi = s_rmpApi = new RmpApi(logger, JalvorixUrls.GetRmpApiUrl(environment));
        var motionLibraryApi = new MotionLibraryApi(logger, JalvorixUrls.GetMlApiUrl(environment));
        var identityProvider = new LocalCognitoIdentityProvider(
            settings.GetValue("LocalUser.UserId", "local-user"),
            settings.GetValue("LocalUser.Email", "local.user@localhost"),
            settings.GetValue("LocalUser.GivenName", "Local"),
            settings.GetValue("LocalUser.FamilyName", "User"));

        s_loginAPI = new LoginAPI(identityProvider, rmpApi, motionLibraryApi);
        s_loginAPI.onUserLoginSuccess += (_, _) => FilteredEventListRuleManager.UpdateUser(activeUser);
        s_teamAPI = new TeamAPI(rmpApi, s_loginAPI);
        s_teamAPI.onTeamChanged += (_, e) => StudioUIManager.config.selectedTeam.Value = e.Team;
        s_teamAPI.onTeamChanged += (_, _) => SetCartUserRoleData(UnityEngine.Object.FindObjectOfType<CartViewFloatingPanel>());
        FloatingPanel.onAnyPanelOpening -= FloatingPanel_onAnyPanelOpening;
        FloatingPanel.onAnyPanelOpening += FloatingPanel_onAnyPanelOpening;
        s_dashboardAPI = new DashboardAPI(rmpApi, s_teamAPI);
        s_commercialManager = new CommercialManager(rmpApi, s_teamAPI, s_dashboardAPI, environment == AuthEnvironment.DevRelease);
        s_internetConnectivityManager = new InternetConnectivityManager(rmpApi.IsReachable);
        syncFrameworkManager = new SyncFrameworkManager(s_internetConnectivityManager);
        motionLibraryManager = new MotionLibraryManager(motionLibraryApi,
            new MotionLibrarySearch(new SearchClient(new SearchConfig(settings.GetValue("MotionLibrary.SearchAppId", "studio"), settings.GetValue("MotionLibrary.SearchApiKey", "search-only")))));
        mixpanelEventPublisher = new MixpanelEventPublisher(publicApi);

        DependencySolver.Register(StudioInjectionKey.ILoginAPI, s_loginAPI);
        DependencySolver.Register(StudioInjectionKey.TeamAPI, s_teamAPI);
        DependencySolver.Register(StudioInjectionKey.DashboardAPI, s_dashboardAPI);
        DependencySolver.Register(StudioInjectionKey.ICommercialManager, s_commercialManager);
        DependencySolver.Register(StudioInjectionKey.IInternetConnectivityManager, s_internetConnectivityManager);
        DependencySolver.Register(StudioInjectionKey.ISyncFrameworkManager, syncFrameworkManager);
        DependencySolver.Register(StudioInjectionKey.IMotionLibraryManager, motionLibraryManager);
    }

    /// <summary>Signs the local user in, loads the user's teams and selects the first.</summary>
    public static async Task SignInAndLoadTeamData()
    {
        await s_loginAPI.SignIn();
        await s_teamAPI.LoadTeams();
        await RequestTeamChange(s_teamAPI.rootData.teams.First().team_id);
    }

    /// <summary>
    /// Selects another of the user's teams (connection checked, teams and licences read anew) and loads its data, its
    /// actor presets included.
    /// </summary>
    public static async Task RequestTeamChange(TeamId teamId)
    {
        await s_internetConnectivityManager.CheckConnectivity();
        await s_teamAPI.LoadTeams();
        await s_teamAPI.SelectTeam(teamId);
        await s_dashboardAPI.LoadDashboardData();
        await motionLibraryManager.InitializeAndLoad(teamId, null);
        actorProfilePresetsManager?.SetActorProfilePresets(await ListActorProfilePresets());
        s_isTeamDataLoaded = true;
        s_onTeamDataLoaded?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>The runtime checks the connectivity every few seconds while it runs, so that going offline (and back) is seen by itself.</summary>
    private void Start()
    {
        StartCoroutine(CheckConnectivityPeriodically());
    }

    private static IEnumerator CheckConnectivityPeriodically()
    {
        while (true)
        {
            yield return new WaitForSeconds(CONNECTIVITY_CHECK_INTERVAL_SECONDS);
            var check = s_internetConnectivityManager?.CheckConnectivity();
            yield return new WaitUntil(() => check == null || check.IsCompleted);
        }
    }

    /// <summary>The team-settings page of the selected team on the account website.</summary>
    public static string GetCurrentTeamSettingsUrl()
    {
        return new JalvorixUrls(s_environment).GetTeamUrl(s_teamAPI.rootData.teams.IndexOf(s_teamAPI.selectedTeam));
    }

    /// <summary>A cart opening after the sign-in (its scene loads after the start) is told the user's role at once.</summary>
    private static void FloatingPanel_onAnyPanelOpening(object panel, EventArgs e)
    {
        if (panel is CartViewFloatingPanel cart && activeUser != null)
        {
            SetCartUserRoleData(cart);
        }
    }

    /// <summary>Tells the cart the user's role in the selected team and whether that role may top up and spend the team's balance.</summary>
    private static void SetCartUserRoleData(CartViewFloatingPanel cart)
    {
        cart?.SetUserRoleData(activeUser.role.ToString(), activeUser.canAddToTeamBalance, activeUser.canUseTeamBalance);
    }

    /// <summary>The id Mixpanel knows the user by: the signed-in user's id (the public API falls back to the machine's).</summary>
    public static string GetMixpanelDistinctId()
    {
        return activeUser?.userId?.Value;
    }

    /// <summary>The humanoid mappings the selected team has saved.</summary>
    public static Task<List<HumanoidCharacterBoneMap>> ListTeamCharacterHumanoidMaps()
    {
        return s_rmpApi.ListTeamHumanoidMaps(selectedTeamId);
    }

    /// <summary>Saves a humanoid mapping for the selected team under the name the user gave it.</summary>
    public static Task CreateHumanoidMapPreset(string name, HumanoidCharacterBoneMap map)
    {
        return s_rmpApi.CreateTeamHumanoidMap(selectedTeamId, name, map);
    }

    public static Task<RmpTrialSubscriptionResult> StartFCTrialSubscriptions()
    {
        return s_commercialManager.StartFaceCaptureTrial();
    }
}
