/*
 * Shows the exposed properties of the animation action selected in the scene and keeps them
 * current. Awake binds the component manager to one linked list and subscribes to scene load,
 * unload and selection events. Loading a scene records it and listens for its remote changes. Each
 * selection change clears the list and, for an animation action, relinks it to a new list of that
 * action's exposed details.
 */
using Assets.Studio2.Scripts.Views.SceneView;
using Entities;
using Entities.Abstractions.Generics;
using Entities.Connection;
using Entities.ExposedDetails;
using Entities.Extensions;
using StudioRuntimes;
using StudioRuntimes.Managers;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Models;
using System;
using UnityEngine;

namespace Studio2.Scripts.Views.DetailsView.UI.ActionDetailsPanel
{
    public class ActionDetailsPanel : SerializedPropertyBase
    {
        public bool IsExpanded { get; private set; } = true;

        [SerializeField] private StudioComponentManager studioComponentManager;
        /// <summary>
        /// Awake binds this one instance to studioComponentManager, so selection changes relink its
        /// contents rather than replacing it.
        /// </summary>
        private readonly LinkedEventList<BaseExposedDetail> _actionProperties = new LinkedEventList<BaseExposedDetail>();

        private IStudioScene _activeScene;
        private Entities.Animation.Actions.LiveActions.BaseLiveAction _selectedLiveAction;

        [StudioInject(StudioInjectionKey.IStudioSceneManager)]
        private readonly ISceneManager _sceneManager;

        public string ActionName => _selectedLiveAction?.name;

        protected override void Awake()
        {
            base.Awake();
            studioComponentManager.SetDataSource(_actionProperties);
            _sceneManager.onSceneLoaded += SceneManager_onSceneLoaded;
            _sceneManager.onSceneUnloaded += SceneManager_onSceneUnloaded;
            ScenePresenter.instance.onSelectedSceneItemChanged += ScenePresenter_onSelectedSceneItemChanged;
        }

        private void OnDestroy()
        {
            _sceneManager.onSceneLoaded -= SceneManager_onSceneLoaded;
            _sceneManager.onSceneUnloaded -= SceneManager_onSceneUnloaded;
            ScenePresenter.instance.onSelectedSceneItemChanged -= ScenePresenter_onSelectedSceneItemChanged;
        }

        private void SceneManager_onSceneLoaded(object sender, IStudioScene studioScene)
        {
            // Only the latest loaded scene is tracked; unload clears it.
            _activeScene = studioScene;
            studioScene.onRemoteChangesApplied += CurrentScene_OnRemoteChangesApplied;
        }

        private void SceneManager_onSceneUnloaded(object sender, string e)
        {
            if (_activeScene != null)
            {
                _activeScene.onRemoteChangesApplied -= CurrentScene_OnRemoteChangesApplied;
                _activeScene = null;
            }
        }

        private void CurrentScene_OnRemoteChangesApplied(object sender, SerializedPropertyChange e)
        {
            // UI work runs on the main thread; changes whose type is not Action are ignored.
            AsyncThread.RunOnMainThread(() =>
            {
                if (e.GetChangeType() == Entities.Connection.PropertyChangeObjectType.Action)
                {
                    // Refreshes only the displayed values matching the changed path.
                    studioComponentManager.UpdateChildrenValues(e.path);
                    RaiseOnValueChanged();
                }
            });

        }

        private void ScenePresenter_onSelectedSceneItemChanged(object sender, Assets.Studio2.Scripts.Views.SceneView.SelectedSceneItemChangedEventArgs e)
        {
            // Clearing happens before the scene check, so with no loaded scene the panel is
            // emptied and then the exception is thrown.
            _actionProperties.UnLinkAndClear();
            _selectedLiveAction = null;
            if (_activeScene == null)
            {
                throw new NullReferenceException(nameof(_activeScene));
            }

            // A null selection or any other item type leaves the list empty and ActionName null.
            if (e.NewSelectedItem?.ItemType == EntityTypes.Enums.SceneElementType.ANIMATION_ACTION)
            {
                var action = Assets.Studio2.Scripts.Views.SceneView.ScenePresenter.instance.LiveInputHandler.GetBaseLiveActionFromGuid(e.NewSelectedItem.Guid);
                _selectedLiveAction = action;
                // An action not found for the guid also leaves the panel empty.
                if (action != null)
                {
                    var exposedAction = ExposedPropertyFactory.GetProperties(action, _activeScene.world);
                    var listData = new EventList<BaseExposedDetail>();
                    listData.AddRange(exposedAction.exposedDetails);
                    _actionProperties.LinkTo(listData);
                }
            }
            // Raised on every path past the check so listeners redraw, even when nothing was
            // linked.
            RaiseOnValueChanged();
        }

        public void ToggleExpanded()
        {
            // Only the expanded flag changes; listeners are notified so the view can redraw.
            IsExpanded = !IsExpanded;
            RaiseOnValueChanged();
        }
    }
}
