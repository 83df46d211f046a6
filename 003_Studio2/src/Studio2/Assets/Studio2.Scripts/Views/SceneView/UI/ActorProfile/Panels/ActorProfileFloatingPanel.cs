/*
 * Runs the actor profile edit panel in three modes: adding a new actor, editing an actor already
 * in the scene, or editing a stored preset. One of OpenPresetEdit, AddNewActor or OpenActorEdit
 * has to run first, because each one sets _panelMode, stores the starting values in
 * _initialProfileValues and then opens the panel. While the panel is open, events from the name,
 * color and measurement managers write each edit straight into either the actor's
 * ActorProfileComponent or the preset's PresetData, so the change shows at once. SaveActorProfile
 * sets _saveChanges and closes the panel. OnPanelClose then either commits the edits for the
 * current mode or restores them from the snapshot, and ResetValues clears the state of that
 * session.
 */
using System;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Views.Entities3DView;
using Assets.Studio2.Scripts.Views.SceneView.UI.FloatingPanels;
using Assets.Studio2.Scripts.Views.SceneView.UI.Tooltips;
using Entities;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Helper;
using Entities.Pipeline;
using Jalvorix.Smartsuit.Studio;
using GarmeDor.models.assets;
using Serilog;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models.DataClasses;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile{
    /// <summary>
    /// Defines the edit panel for an actor profile
    /// </summary>
    public class ActorProfileFloatingPanel : PopupFloatingPanelSerializedProperty
    {
        /// <summary>
        /// Identity under which the floating panel system knows this panel.
        /// </summary>
        public override             FloatingPanelIdentity Identity => FloatingPanelIdentity.ACTOR_PROFILE_PANEL;
        /// <summary>
        /// X position used by SetupFloatingPanel for the two actor modes; preset mode puts the
        /// panel at 0 instead.
        /// </summary>
        public const float ACTOR_EDIT_POSX_OFFSET = 360.0f;
        
        /// <summary>
        /// Reports changes through onActorNameChanged; its ActorName is what gets saved as the
        /// entity or preset name.
        /// </summary>
        [SerializeField] private    ActorNameManager     _actorNameManager;
        [SerializeField] private    ActorProfileColorStageManager _colorStageManager;
        [SerializeField] private    ActorProfileMeasurementsManager _measurementsManager;
        
        /// <summary>
        /// Receives the before and after values of updates in UpdateActorPreset and
        /// UpdateActorProfile; it is readonly and never assigned here, so it depends on the
        /// StudioInject injection.
        /// </summary>
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;
        
        
        /// <summary>
        /// Set only by the scene-loaded event, yet AddNewActor, AddActorToScene and
        /// UpdateActorProfile all dereference it, so a scene must have loaded before those run.
        /// </summary>
        private StudioRuntimes.IStudioScene _activeScene;
        /// <summary>
        /// Chooses the branch in nearly every method below; ResetValues does not clear it, so it
        /// keeps the last mode after the panel closes.
        /// </summary>
        private ActorProfilePanelMode _panelMode;
        /// <summary>
        /// Null while a preset is edited, and again after ResetValues.
        /// </summary>
        private Entity                        _actorEntity; //cached, but could be null
        private ActorProfileComponent         _actorProfileComponent;
        /// <summary>
        /// Set only by OpenPresetEdit; its PresetData is edited in place while the panel is open.
        /// </summary>
        private ActorProfilePreset            _presetBeingEdited;
        /// <summary>
        /// Becomes true only in SaveActorProfile; OnPanelClose reads it to choose between
        /// committing and rolling back.
        /// </summary>
        private bool                          _saveChanges;
        /// <summary>
        /// Snapshot taken when the panel opens, before any edit; it is used to roll back on cancel
        /// and is passed to tracking as the old values.
        /// </summary>
        private ActorProfileData              _initialProfileValues;
        private Serilog.ILogger            _logger;
        
        private global::Studio2.Scripts.Managers.ShortcutsManager.ShortcutsManager shortcutsManager => StudioRuntimeUnity.shortcutsManager;
        private ActorProfilePresetsManager actorProfilePresetsManager => StudioRuntimeUnity.actorProfilePresetsManager;

        /// <summary>
        /// Backing field for the lazily looked-up tooltip panel below.
        /// </summary>
        private ActorNameTooltipFloatingPanel _mActorNameTooltipFloatingPanel;
        private ActorNameTooltipFloatingPanel _actorNameTooltipFloatingPanel
        {
            // Looks the panel up on first use and caches it; if the lookup returns null, it is
            // tried again on the next access.
            get
            {
                if (_mActorNameTooltipFloatingPanel == null)
                {
                    _mActorNameTooltipFloatingPanel = FloatingPanel.Get<ActorNameTooltipFloatingPanel>(FloatingPanelIdentity.ACTOR_NAME_TOOLTIP_PANEL);
                }

                return _mActorNameTooltipFloatingPanel;
            }
        }

        #region Property Fields
        /// <summary>
        /// The view reads these properties; RaiseOnValueChanged tells it to read them again.
        /// </summary>
        public string                         PanelTitle                       => GetPanelTitle();
        public string                         SaveButtonText                   => GetSaveButtonText();
        public string                         SaveDisabledReasonText           => GetDisabledSaveButtonTooltip();
        /// <summary>
        /// Shows the count of optional measurements from the measurements manager as text.
        /// </summary>
        public string                         AdditionalMeasurementsCount      => _measurementsManager.OptionalMeasurementsCount.ToString();
        public Color                          CurrentColor                     { get; private set; }
        public bool                           EditingPreset                    => _panelMode == ActorProfilePanelMode.EDITING_PRESET;
        public bool                           AdditionalMeasurementsContainerVisible { get; private set; }
        /// <summary>
        /// Enabled only when GetDisabledSaveButtonTooltip returns null or whitespace; for example,
        /// an invalid name returns "Enter a valid Actor name", which disables saving.
        /// </summary>
        public bool                           SaveButtonEnabled                => string.IsNullOrWhiteSpace(SaveDisabledReasonText);
        #endregion
        #region FloatingPanel
        /// <summary>
        /// Subscribes to the scene and to the child managers once for the whole life of the panel;
        /// OnDestroy removes the same handlers.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<ActorProfileFloatingPanel>().WithUnityContext(this);
            
            // ScenePresenter.instance has to exist when this Awake runs.
            ScenePresenter.instance.onSceneLoaded += ScenePresenter_onSceneLoaded;
            _actorNameManager.onActorNameChanged += ActorNameManager_onActorNameChanged;
            _colorStageManager.onColorSelected += ColorStageManager_onColorSelected;
            _measurementsManager.onMeasurementValueChange += MeasurementsManager_onMeasurementValueChange;
            _measurementsManager.onMeasurementRevertToDefault += MeasurementsManager_onMeasurementRevertToDefault;
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            ScenePresenter.instance.onSceneLoaded -= ScenePresenter_onSceneLoaded;
            _actorNameManager.onActorNameChanged -= ActorNameManager_onActorNameChanged;
            _colorStageManager.onColorSelected -= ColorStageManager_onColorSelected;
            _measurementsManager.onMeasurementValueChange -= MeasurementsManager_onMeasurementValueChange;
            _measurementsManager.onMeasurementRevertToDefault -= MeasurementsManager_onMeasurementRevertToDefault;
        }
        /// <summary>
        /// Runs after one of the open methods has set the mode and the initial values.
        /// </summary>
        protected override void OnPanelOpen()
        {
            base.OnPanelOpen();
            
            // Both Enter keys call SaveActorProfile only while the panel is open; OnPanelClose
            // removes them.
            shortcutsManager.SubscribeToKeyboardShortcut("submit-enter", SaveActorProfile);
            shortcutsManager.SubscribeToKeyboardShortcut("submit-numpad-enter", SaveActorProfile);

            _actorNameManager.OnPanelOpen();
            // CurrentColor was already set by the open method, so the color picker starts on the
            // actor's or preset's color.
            _colorStageManager.SetSelectedColorElementOnEdit(CurrentColor);

            StudioUIManager.uiContextManager.SetIsActorProfileEditActive(true);
            // Preset mode has no entity in the scene, so only the actor modes change the
            // visualizer.
            switch (_panelMode)
            {
                case ActorProfilePanelMode.ADDING_ACTOR:
                case ActorProfilePanelMode.EDITING_ACTOR:
                    // while editing, outlines look weird because they can get obscured by some objects. because of that, hide outlines while editing.
                    EntityVisualizer.Instance.SetActorProfileEditVisibility(true, _actorEntity);
                    break;
            }
            
            // Makes the view read the title, button text and save state again for the new mode.
            RaiseOnValueChanged();
        }
        /// <summary>
        /// async void, so exceptions that escape here, such as the null checks thrown before the
        /// try blocks of the save helpers, are not caught by the caller.
        /// </summary>
        protected override async void OnPanelClose()
        {
            base.OnPanelClose();

            shortcutsManager.UnsubscribeFromKeyboardShortcut("submit-enter", SaveActorProfile);
            shortcutsManager.UnsubscribeFromKeyboardShortcut("submit-numpad-enter", SaveActorProfile);
            
            // If the edit flag is already false, for example on a second close, nothing below
            // runs, so the commit or rollback happens at most once for each time the edit flag is
            // set.
            if (StudioUIManager.uiContextManager.isActorProfileEditActive.Value == false)
            {
                return;
            }
            
            StudioUIManager.uiContextManager.SetIsActorProfileEditActive(false);
            StudioUIManager.FireOnRequestPreviousCameraView();
            // Takes _actorEntity before ResetValues clears it; in preset mode it is null.
            EntityVisualizer.Instance.SetActorProfileEditVisibility(false, _actorEntity);

            // Null in preset mode.
            if (_actorProfileComponent != null)
            {
                _actorProfileComponent.IsEditProfileMode = false;
            }
            
            if (_saveChanges)//the user pressed save
            {
                if (_actorProfileComponent != null)
                {
                    // The name goes onto the entity here, before the mode-specific saves read the
                    // entity or component.
                    _actorProfileComponent.entity.name = _actorNameManager.ActorName;
                }

                switch (_panelMode)
                {
                    // The presets manager saves the preset from the name, CurrentColor and
                    // measurement values held by the managers.
                    case ActorProfilePanelMode.EDITING_PRESET:
                        await UpdateActorPreset();
                        break;
                    // The preset is created first, then the temporary entity is added to the scene
                    // as a real element; both read the same component.
                    case ActorProfilePanelMode.ADDING_ACTOR:
                        await AddActorPreset();
                        await AddActorToScene();
                        break;
                    case ActorProfilePanelMode.EDITING_ACTOR:
                        // Color and measurements are already on the component from the live edits,
                        // so only the scene data needs to be written.
                        UpdateActorProfile();
                        break;
                }

                // Fired after the awaited saves have finished, even when one of them showed an
                // error popup.
                StudioUIManager.FireOnSaveActorProfile();
            }
            else
            {
                // Cancel path: every live edit is undone according to the mode.
                switch (_panelMode)
                {
                    case ActorProfilePanelMode.EDITING_ACTOR:
                        RestoreToInitialActorProfileValues();
                        break;
                    case ActorProfilePanelMode.ADDING_ACTOR:
                        EntityVisualizer.Instance.DeleteTempActor();//if the user had to click away instead of saving, just kill the temporary actor.
                        break;
                    case ActorProfilePanelMode.EDITING_PRESET:
                        // The preset data was changed in place while editing, so it is overwritten
                        // with the snapshot.
                        _presetBeingEdited.UpdatePresetData(_initialProfileValues);
                        break;
                }
            }

            // Runs only after the save or rollback above, because those steps still need the
            // entity, component and preset fields.
            ResetValues();

            // Points the name tooltip at whatever actor is selected now.
            if (ScenePresenter.instance.TryGetSelectedActor(out var selectedActor, out var actorEntity, out var actorNewton, out var actorClip))
            {
                _actorNameTooltipFloatingPanel.OnNewEntitySelected(actorEntity);
            }
        }
        #endregion
        #region SubscribeCallbacks
        private void ScenePresenter_onSceneLoaded(object sender, StudioRuntimes.IStudioScene scene)
        {
            _activeScene = scene;
        }
        private void ActorNameManager_onActorNameChanged(object sender, EventArgs e)
        {
            RaiseOnValueChanged();
        }
        /// <summary>
        /// In preset mode only CurrentColor changes, and UpdateActorPreset passes it on when
        /// saving; in the actor modes the visual and the component change at once.
        /// </summary>
        private void ColorStageManager_onColorSelected(object sender, Color newColor)
        {
            SetCurrentColor(newColor);
            
            switch (_panelMode)
            {
                case ActorProfilePanelMode.ADDING_ACTOR:
                case ActorProfilePanelMode.EDITING_ACTOR:
                    EntityVisualizer.Instance.ChangeColorOfVisualizedEntity(_actorEntity, newColor);
                    // Writing to the component lets AddActorPreset and UpdateActorProfile, which
                    // build their data from the component, pick up the new color.
                    _actorProfileComponent.color = EntityHelper.ConvertToEntity(newColor);
                    break;
            }
            
            _actorNameTooltipFloatingPanel.OnNewEntitySelected(_actorEntity);
        }

        /// <summary>
        /// Null args arrive when a field changes without being committed, or is emptied without
        /// clearing; then the save state is only checked again.
        /// </summary>
        private void MeasurementsManager_onMeasurementValueChange(object sender, ActorMeasurementValueChangedArgs args)
        {
            if (args != null)
            {
                SetActorProfileDimension(args.Measurement, args.NewValue);
                RefreshActorProfileAfterDimensionChange();
            }
            
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Resets either the live component or the preset data, and then refreshes the inputs from
        /// the new values; any other mode throws.
        /// </summary>
        private void MeasurementsManager_onMeasurementRevertToDefault(object sender, EventArgs e)
        {
            switch (_panelMode)
            {
                case ActorProfilePanelMode.ADDING_ACTOR:
                case ActorProfilePanelMode.EDITING_ACTOR:
                    ActorProfileHelper.ResetDimensionsToDefault(_actorProfileComponent);
                    break;
                case ActorProfilePanelMode.EDITING_PRESET:
                    ActorProfileHelper.ResetDimensionsToDefault(_presetBeingEdited.PresetData);
                    break;
                default:
                    throw new NotImplementedException(_panelMode.ToString());
            }
            RefreshActorProfileAfterDimensionChange();
        }
        
        #endregion
        #region UpdateActor/Scene
        /// <summary>
        /// Used only in preset mode; the null check throws before the try block, so that case shows
        /// no error popup.
        /// </summary>
        private async Task UpdateActorPreset()
        {
            if (_presetBeingEdited == null)
            {
                throw new InvalidOperationException("_presetBeingEdited must not be null when updating an actor preset");
            }
            
            try
            {
                // The returned value goes to tracking as the new profile values, next to the
                // snapshot.
                var existingActors = await actorProfilePresetsManager.UpdateActorProfilePreset(
                    _presetBeingEdited,
                    _actorNameManager.ActorName,
                    this.CurrentColor,
                    this._measurementsManager.GetAllMeasurementValues());
                
                _mixPanelTrackingManager.TrackActorProfileUpdated(existingActors, _initialProfileValues, _panelMode);
            }
            catch (Exception err)
            {
                // Failures are shown as an error popup and not rethrown, so OnPanelClose
                // continues.
                ErrorPopupPanel.ShowMessage(ErrorCode.UPDATE_ACTOR_PRESET_FAILED, err, transform);
            }
        }

        /// <summary>
        /// Builds the new preset from the current state of the temporary actor's component.
        /// </summary>
        private async Task AddActorPreset()
        {
            if (_actorProfileComponent == null)
            {
                throw new InvalidOperationException("_actorProfileComponent must not be null when adding an actor preset");
            }
            
            try
            {
                var profileData = new ActorProfileData(_actorProfileComponent);
                await actorProfilePresetsManager.CreateActorProfilePreset(profileData);
            }
            catch (Exception err)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.CREATE_ACTOR_PRESET_FAILED, err, transform);
            }
        }
        
        /// <summary>
        /// Removes the temporary visual and then creates a scene element from the same entity, so
        /// the actor is not shown twice.
        /// </summary>
        private async Task AddActorToScene()
        {
            if (this._actorEntity == null)
            {
                throw new InvalidOperationException("_actorEntity must not be null when adding an actor to the scene");
            }
            
            try
            {
                EntityVisualizer.Instance.DeleteTempActor();
                await _activeScene.CreateSceneElement<Entity>(_actorProfileComponent.entity, RmpAssetType.E_actor);
            }
            catch (Exception err)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.SCENE_ADD_ACTOR_FAILED, err, transform);
            }
        }
        
        /// <summary>
        /// Writes the component's current values into the scene for _actorEntity and reports the
        /// new values next to the snapshot.
        /// </summary>
        private void UpdateActorProfile()
        {
            if (_actorProfileComponent == null)
            {
                throw new InvalidOperationException("_actorProfileComponent must not be null when adding an actor preset");
            }
                
            try
            {
                var newData = new ActorProfileData(_actorProfileComponent);
                _activeScene.SetActorProfileData(_actorEntity, newData);
                _mixPanelTrackingManager.TrackActorProfileUpdated(newData, _initialProfileValues, _panelMode);
            }
            catch (Exception err)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.MULTI_ACTOR_CALIBRATION_FAILED, err, transform);
            }
        }
        #endregion
        #region UserActions
        /// <summary>
        /// Preset mode works on the preset object itself; no entity is involved.
        /// </summary>
        public void OpenPresetEdit(ActorProfilePreset preset)
        {
            _panelMode = ActorProfilePanelMode.EDITING_PRESET;
            _presetBeingEdited = preset;
            _actorNameManager.SetActorName(preset.PresetData.Name);
            CurrentColor = EntityHelper.ConvertToUnity(preset.PresetData.Color);
            _measurementsManager.Initialize(preset.PresetData);
            // The snapshot is built as its own ActorProfileData from the preset's name, color and
            // measurements, so that cancel can write it back over the edited PresetData.
            _initialProfileValues = new ActorProfileData(preset.PresetData.Name, preset.PresetData.Color, preset.PresetData.Measurements);

            SetupFloatingPanel();
            OpenFloatingPanel();
        }
        
        /// <summary>
        /// Creates a temporary actor entity, sets it up, and then opens it through OpenActorEdit in
        /// ADDING_ACTOR mode.
        /// </summary>
        public void AddNewActor()
        {
            _panelMode = ActorProfilePanelMode.ADDING_ACTOR;
            
            var actorEntity = EntityFactory.CreateEntityWithActorProfile();//create temp entity
            actorEntity.AddComponentIfNotExist<AnimatableComponent>();//add animatable so that we can visualize animation on the added actor
            
            // Places the new actor at a free spot in the active scene's world, so a scene must be
            // loaded.
            actorEntity.transform.SetLocalPosition(_activeScene.world.GetFreeNewtonPosition());
            
            actorEntity.name = null;//make sure that it hasn't any name set, for default names
            _actorNameManager.SetActorName(null);
            var actor = actorEntity.GetComponent<ActorProfileComponent>();
            // SetRandomColor also selects that color in the picker; OpenActorEdit reads the color
            // back from the component into CurrentColor.
            actor.color = EntityHelper.ConvertToEntity(_colorStageManager.SetRandomColor(false));
            EntityVisualizer.Instance.ConvertTempActorEntityToUnity(actorEntity);
            OpenActorEdit(actorEntity, ActorProfilePanelMode.ADDING_ACTOR);
        }

        /// <summary>
        /// Throws if the entity has no ActorProfileComponent.
        /// </summary>
        public void OpenActorEdit(Entity actorEntity, ActorProfilePanelMode panelMode = ActorProfilePanelMode.EDITING_ACTOR)
        {
            _panelMode = panelMode;
            _actorEntity = actorEntity;
            
            if (!_actorEntity.TryGetComponent(out _actorProfileComponent))
            {
                throw new InvalidOperationException($"Could not find {typeof(ActorProfileComponent)} in Entity {_actorEntity.name}");
            }
            // Cleared again in OnPanelClose whether the edit is saved or not.
            _actorProfileComponent.IsEditProfileMode = true;
            // Taken before any edit, so for a new actor it holds the random color and null name
            // set in AddNewActor.
            _initialProfileValues = new ActorProfileData(_actorProfileComponent);
            _actorNameManager.SetActorName(_actorEntity.name);
            CurrentColor = EntityHelper.ConvertToUnity(_actorProfileComponent.color);
            _measurementsManager.Initialize(_actorProfileComponent);
            
            // Moves the camera to a front view of the actor while it is edited; OnPanelClose asks
            // for the previous view again.
            StudioUIManager.FireOnCameraViewActor(new CameraViewActorArgs(actorEntity, FixedCameraViews.Front, true));

            _actorNameTooltipFloatingPanel.OnNewEntitySelected(_actorEntity);
            
            SetupFloatingPanel();
            OpenFloatingPanel();
        }
        #endregion
        #region PanelController
        /// <summary>
        /// Actor modes get a non-blocking panel moved ACTOR_EDIT_POSX_OFFSET to the right; preset
        /// mode gets a blocking panel at the center.
        /// </summary>
        private void SetupFloatingPanel()
        {
            switch (_panelMode)
            {
                case ActorProfilePanelMode.ADDING_ACTOR:
                case ActorProfilePanelMode.EDITING_ACTOR:
                    ConvertToNonBlocking();
                    PanelTransform.localPosition = new Vector3(ACTOR_EDIT_POSX_OFFSET, 0, 0);
                    break;
                case ActorProfilePanelMode.EDITING_PRESET:
                    ConvertToBlocking();
                    PanelTransform.localPosition = new Vector3(0, 0, 0);
                    break;
            }
        }
        #endregion
        #region Property Setters
        /// <summary>
        /// Stores the color and refreshes the view; the entity and component are updated by the
        /// caller.
        /// </summary>
        private void SetCurrentColor(Color color)
        {
            this.CurrentColor = color;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Writes one dimension into the component or into the preset data; preset mode also calls
        /// AutoScaleDimensions on the preset after each change.
        /// </summary>
        private void SetActorProfileDimension(ActorProfileMeasurement measurement, float newValue)
        {
            
            switch (_panelMode)
            {
                case ActorProfilePanelMode.ADDING_ACTOR:
                case ActorProfilePanelMode.EDITING_ACTOR:
                    _actorProfileComponent.SetDimension(measurement.Dimension, newValue);
                    break;
                case ActorProfilePanelMode.EDITING_PRESET:
                    _presetBeingEdited.PresetData.SetDimension(measurement.Dimension, newValue);
                    _presetBeingEdited.AutoScaleDimensions();
                    break;
            }
        }
        
        /// <summary>
        /// In the actor modes the component's values are applied to the skeleton; in both branches
        /// the inputs are then reloaded, because other dimensions may have changed with this one.
        /// </summary>
        private void RefreshActorProfileAfterDimensionChange()
        {
            switch (_panelMode)
            {
                case ActorProfilePanelMode.ADDING_ACTOR:
                case ActorProfilePanelMode.EDITING_ACTOR:
                    _actorProfileComponent.ApplyProfileToSkeleton();
                    // A null world is skipped by the ?. call.
                    if(this._panelMode == ActorProfilePanelMode.ADDING_ACTOR) { ((Entities.Persistence.World)this._actorEntity.world)?.FireCurrentEventQueue(); } //to re-initialise actor visual renderer
                    // Reloading after the skeleton update lets the inputs show the values as they
                    // are now.
                    _measurementsManager.RefreshMeasurementsInputValues();
                    break;
                case ActorProfilePanelMode.EDITING_PRESET:
                    _measurementsManager.RefreshMeasurementsInputValues();
                    break;
            }
            
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Writes the snapshot back to the component and sets the visual color again, because
        /// ColorStageManager_onColorSelected changed the visual separately.
        /// </summary>
        private void RestoreToInitialActorProfileValues()
        {
            //we want to do this when we reject the changes we made
            _actorProfileComponent.SetFromActorProfileData(_initialProfileValues);
            EntityVisualizer.Instance.ChangeColorOfVisualizedEntity(_actorEntity, EntityHelper.ConvertToUnity(_actorProfileComponent.color));
        }

        #endregion
        #region PropertyViewHelpers
        

        /// <summary>
        /// Any mode other than the three handled ones throws.
        /// </summary>
        private string GetSaveButtonText()
        {
            switch (_panelMode)
            {
                case ActorProfilePanelMode.ADDING_ACTOR:
                    return "Add Actor";
                case ActorProfilePanelMode.EDITING_ACTOR:
                case ActorProfilePanelMode.EDITING_PRESET:
                    return "Save changes";
                default:
                    throw new NotImplementedException(_panelMode.ToString());
            }
        }

        /// <summary>
        /// Checks run in order and the first failure is the reason returned; null means saving is
        /// allowed.
        /// </summary>
        private string GetDisabledSaveButtonTooltip()
        {
            if (!_actorNameManager.IsActorNameValid)
            {
                return "Enter a valid Actor name";
            }
            if (!_measurementsManager.RequiredFieldsFilled())
            {
                return "Fill out all required measurement fields";   
            }
            if (_measurementsManager.HasIncompleteFields())
            {
                return "Some measurement fields are incomplete";
            }

            return null;
        }

        /// <summary>
        /// Unknown modes fall back to the edit title instead of throwing.
        /// </summary>
        private string GetPanelTitle()
        {
            switch (_panelMode)
            {
                case ActorProfilePanelMode.ADDING_ACTOR:
                    return "Add new Actor";
                case ActorProfilePanelMode.EDITING_ACTOR:
                    return "Edit Actor profile";
                case ActorProfilePanelMode.EDITING_PRESET:
                    return "Edit Actor preset";
                default:
                    return "Edit Actor profile";
            }
        }
        
        #endregion
        
        #region Helpers
        /// <summary>
        /// Only flips the flag the view reads; ResetValues sets it back to hidden.
        /// </summary>
        public void ToggleAdditionalMeasurementsContainer()
        {
            AdditionalMeasurementsContainerVisible = !AdditionalMeasurementsContainerVisible;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Reached from the Save button and from both Enter shortcuts.
        /// </summary>
        public void SaveActorProfile()
        {
            // Returns while a name or measurement field has focus, so pressing Enter while typing
            // does not save and close the panel.
            if (AnyInputFieldSelected())
            {
                return;
            }
            // Checks the same rules that disable the button, so the Enter keys cannot save invalid
            // input.
            if (!SaveButtonEnabled)
            {
                return;
            }
            
            this._saveChanges = true;
            this.CloseFloatingPanel();
        }
        /// <summary>
        /// Asks the dashboard to remove the preset and closes without setting _saveChanges, so
        /// OnPanelClose takes the cancel path and writes _initialProfileValues back into the
        /// preset.
        /// </summary>
        public void DeletePreset()
        {
            DashboardView.DashboardPresenter.instance.RequestRemoveActorPreset(_presetBeingEdited);
            this.CloseFloatingPanel();
        }
        private bool AnyInputFieldSelected()
        {
            if (_actorNameManager.IsSelected()) { return true; }
            if (_measurementsManager.IsAnyFieldSelected()) { return true; }
            return false;
        }
        #endregion
        #region Cleanup
        /// <summary>
        /// Clears the state of the session; _panelMode, _initialProfileValues and CurrentColor keep
        /// their values until the next open sets them.
        /// </summary>
        private void ResetValues()
        {
            _actorEntity = null;
            _actorProfileComponent = null;
            _presetBeingEdited = null;
            
            _saveChanges = false;
            AdditionalMeasurementsContainerVisible = false;

            _actorNameManager.ResetValues();
        }
        #endregion
    }
}
