/*
 * Shows one saved actor profile preset as a list row and carries out the row's actions. The name,
 * formatted height and color are read from the bound preset each time they are asked for.
 * Initialize must run before any action, because it supplies the presets manager and the scene
 * that actors are added to. The scene can later be replaced through SetActiveScene. Each action
 * raises onListItemAction once it has run, but a failed add raises nothing.
 */
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Utilities;
using Assets.Studio2.Scripts.Views.DashboardView;
using Entities.Abstractions.Generics;
using Entities.Components;
using Jalvorix.Smartsuit.Studio;
using Serilog;
using StudioRuntimes;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using System;
using UnityEngine;
using ILogger = Serilog.ILogger;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile
{
    public class ActorProfilePresetListEntry : DataViewEntryWithProperty<ActorProfilePreset>
    {
        /// <summary>
        /// Raised after an edit or delete request, and after an add only if the add succeeds. The
        /// add passes null args; the other two pass EventArgs.Empty.
        /// </summary>
        public event EventHandler onListItemAction;

        private IStudioScene _activeScene;
        private ActorProfilePresetsManager _actorProfilePresetsManager;

        private ILogger _logger;

        protected override string ViewName => _preset.Name;

        /// <summary>
        /// Read through the current value on every access, so name, height and color always reflect
        /// the preset the entry is bound to now.
        /// </summary>
        private ActorProfileData _preset => value.PresetData;

        #region Public Methods

        public void Initialize(ILogger logger, IStudioScene activeScene, ActorProfilePresetsManager actorProfilePresetsManager)
        {
            _logger = logger.ForContext<ActorProfilePresetListEntry>();
            _activeScene = activeScene;
            _actorProfilePresetsManager = actorProfilePresetsManager;

            RaiseOnValueChanged();
        }

        public void SetActiveScene(IStudioScene activeScene)
        {
            // The list manager passes the newly loaded scene here, and null when a scene unloads.
            _activeScene = activeScene;
        }

        public void RefreshUI()
        {
            RaiseOnValueChanged();
        }

        public string ActorProfileName => _preset.Name;

        /// <summary>
        /// Formatted in the current measurement setting, so the list manager refreshes every entry
        /// when that setting changes.
        /// </summary>
        public string DisplayHeight => UiUtilities.GetCurrentSettingMeasurementString(_preset.GetTotalHeight(), 1, null, true);

        public Color ActorProfileColor => EntityHelper.ConvertToUnity(_preset.Color);

        /// <summary>
        /// The method is async void, so this try/catch is the only place a failed add is handled. A
        /// failure shows an error popup attached to this entry's transform and skips
        /// onListItemAction.
        /// </summary>
        public async void AddActorFromPreset()
        {
            try
            {
                await _actorProfilePresetsManager.AddActorFromPreset(_activeScene,_preset);
                onListItemAction?.Invoke(this, null);
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.SCENE_ADD_ACTOR_FAILED, e, transform);
            }
        }

        public void EditPreset()
        {
            // Hands the whole preset wrapper, not just its profile data, to the actor profile
            // panel for editing.
            FloatingPanel.Get<ActorProfileFloatingPanel>(FloatingPanelIdentity.ACTOR_PROFILE_PANEL).OpenPresetEdit(value);
            onListItemAction?.Invoke(this, EventArgs.Empty);
        }

        public void RequestDeletePreset()
        {
            // Only asks the dashboard to remove the preset. When the collection's onItemRemoved
            // fires, the list manager refreshes.
            DashboardPresenter.instance.RequestRemoveActorPreset(value);
            onListItemAction?.Invoke(this, EventArgs.Empty);
        }
        #endregion Public Methods
    }
}
