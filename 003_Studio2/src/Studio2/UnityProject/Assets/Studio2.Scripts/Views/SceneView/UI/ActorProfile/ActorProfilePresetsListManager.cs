/*
 * Creates one entry per preset in the presets manager's collection and keeps those entries up to
 * date. Awake binds the collection as data source and subscribes to scene load and unload, preset
 * add, remove and update, and measurement-metric changes. OnDestroy removes the same
 * subscriptions. Each new entry is given the logger, the active scene and the presets manager, and
 * its action event is relayed upward. Any preset or metric change refreshes every entry and then
 * raises onValueChanged.
 */
using System;
using Assets.Studio2.Scripts.Views.DashboardView;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Helper;
using Entities.Components;
using Serilog;
using StudioRuntimes;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Models;
using Studio2.Scripts.Utilities;
using StudioRuntimes.Managers;
using Studio2.Scripts.Managers;
using UnityEngine;
using ILogger = Serilog.ILogger;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile
{
    public class ActorProfilePresetsListManager : EntryGenericInstancer<ActorProfilePresetListEntry>
    {
        /// <summary>
        /// Used in Awake, OnDestroy and whenever an entry is created, so it must be set before
        /// Awake runs.
        /// </summary>
        [StudioInject(StudioInjectionKey.IStudioSceneManager)]
        private readonly ISceneManager _sceneManager = default;

        private ILogger _logger;

        public event EventHandler onValueChanged;
        public event EventHandler onListItemAction;

        /// <summary>
        /// Fetched from the runtime on every access rather than cached.
        /// </summary>
        private ActorProfilePresetsManager actorProfilePresetsManager => StudioRuntimeUnity.actorProfilePresetsManager;

        #region Unity
        protected override void Awake()
        {
            base.Awake();

            _logger = Logger.GetLogger<ActorProfilePresetsListManager>();
            // The base instancer builds the entries from this collection, calling
            // OnEntryToBeCreated for each.
            SetDataSource(actorProfilePresetsManager.actorProfilePresets);

            // Entries capture the scene only when they are created, so these handlers push later
            // scene changes to them.
            _sceneManager.onSceneLoaded += SceneManager_onSceneLoaded;
            _sceneManager.onSceneUnloaded += SceneManager_onSceneUnloaded;

            actorProfilePresetsManager.actorProfilePresets.onItemAdded += ActorProfilePresets_onItemAdded;
            actorProfilePresetsManager.actorProfilePresets.onItemRemoved += ActorProfilePresets_onItemRemoved;
            actorProfilePresetsManager.onPresetUpdated += ActorProfilePresets_onPresetUpdated;

            // Entries show their height in the current unit, so a unit change must re-render them.
            StudioRuntimeUnity.playerPrefs.studioSettingsOptions.MeasurementMetric.onValueChanged += MeasurementMetric_onValueChanged;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Each subscription made in Awake is removed here. A missed one would leave that
            // source calling handlers on a destroyed object.
            _sceneManager.onSceneLoaded -= SceneManager_onSceneLoaded;
            _sceneManager.onSceneUnloaded -= SceneManager_onSceneUnloaded;

            actorProfilePresetsManager.actorProfilePresets.onItemAdded -= ActorProfilePresets_onItemAdded;
            actorProfilePresetsManager.actorProfilePresets.onItemRemoved -= ActorProfilePresets_onItemRemoved;
            actorProfilePresetsManager.onPresetUpdated -= ActorProfilePresets_onPresetUpdated;

            StudioRuntimeUnity.playerPrefs.studioSettingsOptions.MeasurementMetric.onValueChanged -= MeasurementMetric_onValueChanged;
        }

        protected override void OnEntryToBeCreated(ActorProfilePresetListEntry entry)
        {
            base.OnEntryToBeCreated(entry);

            // Passes the scene that is active at creation time. Later changes arrive through the
            // scene load and unload handlers.
            entry.Initialize(_logger, _sceneManager.GetActiveIStudioScene(), actorProfilePresetsManager);
            entry.onListItemAction += Entry_onListItemAction;
        }

        protected override void OnEntryToBeDestroyed(ActorProfilePresetListEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);
            // Undoes the subscription made in OnEntryToBeCreated, so a destroyed entry's actions
            // no longer reach the panel.
            entry.onListItemAction -= Entry_onListItemAction;
        }


        private void SceneManager_onSceneLoaded(object sender, IStudioScene scene)
        {
            foreach (var entry in entries)
            {
                entry.SetActiveScene(scene);
            }
        }

        private void SceneManager_onSceneUnloaded(object sender, string sceneId)
        {
            foreach (var entry in entries)
            {
                // The unloaded scene's id is ignored. Every entry is left without a scene until
                // the next load.
                entry.SetActiveScene(null);
            }
        }

        private void ActorProfilePresets_onPresetUpdated(object sender, EventArgs e)
        {
            // Preset updates, additions, removals and metric changes all end up in the same full
            // refresh.
            RefreshList();
        }

        private void ActorProfilePresets_onItemRemoved(object sender, ActorProfilePreset e)
        {
            RefreshList();
        }

        private void ActorProfilePresets_onItemAdded(object sender, ActorProfilePreset e)
        {
            RefreshList();
        }

        private void MeasurementMetric_onValueChanged(object sender, UiUtilities.MeasurementMetrics e)
        {
            RefreshList();
        }

        private void Entry_onListItemAction(object sender, EventArgs e)
        {
            // Re-raised with the manager as sender and null args, so listeners never see which
            // entry acted.
            onListItemAction?.Invoke(this, null);
        }
        #endregion Unity

        #region Public
        /// <summary>
        /// The preset count properties forward to the presets manager; nothing here counts entries.
        /// </summary>
        public bool HasEntries => actorProfilePresetsManager.HasSavedPresets;
        public bool HasMaxEntries => actorProfilePresetsManager.HasMaxPresets;
        public int UsedPresets => actorProfilePresetsManager.UsedPresets;
        public int MaxPresets => actorProfilePresetsManager.MaxPresets;

        public void RefreshList()
        {
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Entries are refreshed before the event fires, so listeners that read the entries see the
        /// updated values.
        /// </summary>
        protected void RaiseOnValueChanged()
        {
            foreach (var entry in entries)
            {
                entry.RefreshUI();
            }

            onValueChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion Public
    }
}
