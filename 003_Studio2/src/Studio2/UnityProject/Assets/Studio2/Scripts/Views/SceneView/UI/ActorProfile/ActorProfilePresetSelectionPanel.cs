/*
 * Floating panel that lists actor presets and shows how many are used against the team's plan
 * limit. Awake subscribes to the list manager and to entitlement changes, and reads the current
 * entitlements at once so the limit is known from the start. Any row action closes the panel. List
 * changes and entitlement changes both raise the panel's value-changed event, so the bound display
 * properties are read again. The plan limit comes from the entitlements; the used and maximum
 * counts come through the list manager.
 */
using Assets.Studio2.Scripts.Utilities;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Helper;
using Entities.Components;
using Studio2.Scripts.DependencyInjection;
using Jalvorix.Smartsuit.Studio;
using Serilog;
using Studio2.Scripts.UI.MessageBox;
using System;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Views.DashboardView;
using StudioRuntimes;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Managers;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.Managers;
using UnityEngine;
using ILogger = Serilog.ILogger;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile
{
    public class ActorProfilePresetSelectionPanel : PopupFloatingPanelSerializedProperty
    {
        [SerializeField] private ActorProfilePresetsListManager actorProfileListManager;

        public override FloatingPanelIdentity Identity { get; } = FloatingPanelIdentity.ACTOR_PROFILE_PRESET_SELECTION_PANEL;

        [StudioInject(StudioInjectionKey.ICommercialManager)]
        private readonly ICommercialManager _commercialManager = default;

        private ILogger _logger;

        /// <summary>
        /// Set in Awake and again on each entitlement change. The usage text, percentage and limit
        /// check all use it.
        /// </summary>
        private int _actorPresetsLimit;

        #region Private Properties
        private int _usedPresets => actorProfileListManager.UsedPresets;
        private int _maxPresets => actorProfileListManager.MaxPresets;
        #endregion Private Properties

        #region Unity
        protected override void Awake()
        {
            base.Awake();

            _logger = Logger.GetLogger<ActorProfilePresetSelectionPanel>().WithUnityContext(this);

            actorProfileListManager.onListItemAction += ActorProfileListManager_onListItemAction;
            actorProfileListManager.onValueChanged += ActorProfileListManager_onValueChanged;
            _commercialManager.onSelectedTeamEntitlementsChanged += CommercialManager_onSelectedTeamEntitlementsChanged;

            SetCommercialManagerValues(_commercialManager.GetSelectedTeamEntitlementsOrDefault());
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            actorProfileListManager.onListItemAction -= ActorProfileListManager_onListItemAction;
            actorProfileListManager.onValueChanged -= ActorProfileListManager_onValueChanged;
            _commercialManager.onSelectedTeamEntitlementsChanged -= CommercialManager_onSelectedTeamEntitlementsChanged;
        }

        private void ActorProfileListManager_onListItemAction(object sender, EventArgs e)
        {
            // Add, edit and delete in a row all close this panel.
            CloseFloatingPanel();
        }

        private void ActorProfileListManager_onValueChanged(object sender, EventArgs e)
        {
            RaiseOnValueChanged();
        }

        private void CommercialManager_onSelectedTeamEntitlementsChanged(object sender, IPlanEntitlements e)
        {
            SetCommercialManagerValues(e);
        }

        private void SetCommercialManagerValues(IPlanEntitlements entitlements)
        {
            // The limit is stored before the event is raised, so listeners read the new value.
            _actorPresetsLimit = entitlements.ActorPresetsLimit;
            RaiseOnValueChanged();
        }
        #endregion Unity

        #region Public
        public bool HasNoPresets => !actorProfileListManager.HasEntries;
        /// <summary>
        /// Is the negation of ShowLimitReachedUpgradeInfo, so it follows that property's rule
        /// exactly.
        /// </summary>
        public bool CanCreateNewPresets => !ShowLimitReachedUpgradeInfo;
        /// <summary>
        /// Null while creation is allowed.
        /// </summary>
        public string CreateNewButtonTooltip => CanCreateNewPresets ? null : "Actor presets limit reached";
        /// <summary>
        /// For example, 3 presets used with a limit of 5 gives "3/5".
        /// </summary>
        public string CurrentlyUsedPresetsText => $"{_usedPresets}/{_actorPresetsLimit}";
        /// <summary>
        /// For example, 3 of 5 gives 0.6. With a limit of 0, float division gives Infinity, or NaN
        /// when nothing is used.
        /// </summary>
        public float PresetsUsagePercentage => (float)_usedPresets / _actorPresetsLimit;
        /// <summary>
        /// True once usage reaches the plan limit, unless usage equals the overall maximum. With a
        /// limit of 5, a maximum of 20 and 5 used, it is true; with a limit of 20, a maximum of 20
        /// and 20 used, it is false.
        /// </summary>
        public bool ShowLimitReachedUpgradeInfo => _usedPresets >= _actorPresetsLimit && !(_usedPresets==_maxPresets);


        public string PresetsInfoTooltip => "Add Actors to the scene using existing presets. Presets are added when creating a new Actor, but are otherwise not linked to Actors in the scene. You can also edit or delete existing presets.";

        public void AddNewActor()
        {
            // This panel closes before the actor profile panel opens in new-actor mode.
            CloseFloatingPanel();
            FloatingPanel.Get<ActorProfileFloatingPanel>(FloatingPanelIdentity.ACTOR_PROFILE_PANEL).AddNewActor();
        }
        #endregion Public
    }
}
