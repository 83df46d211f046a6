/*
 * Keeps an in-memory list of actor profile presets in step with the studio runtime, and adds
 * actors to a scene from a preset's data. Create and delete await the runtime call first and
 * change the local list only after it completes, so an exception from that call leaves the list as
 * it was. Create, update and delete each then send an analytics event and post a success
 * notification. SetActorProfilePresets replaces the whole list, and the count properties at the
 * end read from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile;
using Entities;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Helper;
using Entities.Components;
using Entities.Helper;
using Entities.Persistence.Notifications;
using Entities.Pipeline;
using EntityTypes.Color;
using Studio2.Scripts.Utilities;
using Serilog;
using StudioRuntimes;
using StudioRuntimes.Utilities;
using Studio2.Scripts.Models.DataClasses;
using UnityEngine;

namespace Studio2.Scripts.Managers
{
    public class ActorProfilePresetsManager
    {
        /// <summary>
        /// HasMaxPresets compares against this constant, and MaxPresets starts at the same value.
        /// </summary>
        private const int MAX_PRESETS = 50;
        public int MaxPresets { get; private set; } = MAX_PRESETS;
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;
        private readonly Serilog.ILogger _logger;

        /// <summary>
        /// Observable list changed only by SetActorProfilePresets, CreateActorProfilePreset and
        /// DeleteActorProfilePreset in this class.
        /// </summary>
        public readonly EventList<ActorProfilePreset> actorProfilePresets = new();

        public event EventHandler onPresetUpdated;

        public ActorProfilePresetsManager(IStudioMixPanelTrackingManager mixPanelTrackingManager)
        {
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<ActorProfilePresetsManager>();
            _mixPanelTrackingManager = mixPanelTrackingManager;
        }

        /// <summary>
        /// Clearing first means the list ends up holding exactly the given presets, in their given
        /// order.
        /// </summary>
        public void SetActorProfilePresets(List<ActorProfilePreset> presets)
        {
            actorProfilePresets.Clear();
            actorProfilePresets.AddRange(presets);
        }

        /// <summary>
        /// Gathers the measurements into a dictionary keyed by dimension and stores the new data on
        /// the preset before the runtime call. If that call throws, the preset keeps the new data,
        /// but no event, tracking or notification follows.
        /// </summary>
        public async Task<ActorProfileData> UpdateActorProfilePreset(ActorProfilePreset presetToUpdate, string newName, UnityEngine.Color newColor, IEnumerable<ActorProfileMeasurementInput> newMeasurements)
        {
            if (presetToUpdate == null)
            {
                throw new ArgumentNullException(nameof(presetToUpdate));
            }

            EntityTypes.Color.Color colorToSet = newColor.ConvertToEntity();
            Dictionary<ActorProfileHelper.Dimension, float> newMeasurementsDict = new();
            
            foreach(ActorProfileMeasurementInput input in newMeasurements)
            {
                // Values are stored in meters. Two inputs with the same dimension make
                // Dictionary.Add throw before the preset is touched.
                newMeasurementsDict.Add(input.value.Dimension, input.CurrentMetersValue);
            }

            presetToUpdate.UpdatePresetData(new ActorProfileData(newName, colorToSet, newMeasurementsDict));

            await StudioRuntimeUnity.UpdateActorProfilePreset(presetToUpdate);
            // Raised only after the runtime update completes, so listeners read the data already
            // saved.
            onPresetUpdated?.Invoke(this, EventArgs.Empty);
            StudioRuntimeUnity.mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.ACTOR_PRESET_EDITED);
            NotificationSystem.Log("Actor preset updated", NotificationType.Success);
            return presetToUpdate.PresetData;
        }
        
        public async Task CreateActorProfilePreset(ActorProfileData presetData)
        {
            if (presetData == null)
            {
                throw new ArgumentNullException(nameof(presetData));
            }
            // The runtime supplies the preset id, so the local entry is added only once that id is
            // known.
            string presetId = await StudioRuntimeUnity.CreateActorProfilePreset(presetData);
            actorProfilePresets.Add(new ActorProfilePreset(presetId, presetData));
            StudioRuntimeUnity.mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.ACTOR_PRESET_ADDED);
            NotificationSystem.Log("New Actor preset saved", NotificationType.Success);
        }

        public async Task DeleteActorProfilePreset(ActorProfilePreset preset)
        {
            if (preset == null)
            {
                throw new ArgumentNullException(nameof(preset));
            }
            // An unknown preset throws here, before any runtime call is made.
            if (actorProfilePresets.Contains(preset) == false)
            {
                throw new KeyNotFoundException("Actor profile not found in saved data list - cannot delete");
            }

            // Removal from the local list waits for the runtime delete to complete.
            await StudioRuntimeUnity.DeleteActorProfilePreset(preset);
            actorProfilePresets.Remove(preset);
            NotificationSystem.Log("Actor preset <b>" + preset.PresetData.Name + "</b> deleted", NotificationType.Success);
            StudioRuntimeUnity.mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.ACTOR_PRESET_REMOVED);
        }

        /// <summary>
        /// A null scene is logged and ignored rather than thrown. The entity is fully set up
        /// (animatable component, free position, name, profile data) before it is handed to
        /// CreateSceneElement.
        /// </summary>
        public async Task AddActorFromPreset(IStudioScene scene, ActorProfileData presetData)
        {
            if (scene == null)
            {
                _logger.Error("Active scene is null - cannot add new actor profile");
                return;
            }
            Entity actorEntity = EntityFactory.CreateEntityWithActorProfile();
            actorEntity.AddComponentIfNotExist<Entities.Components.Animation.AnimatableComponent>();
            actorEntity.transform.SetLocalPosition(scene.world.GetFreeNewtonPosition());
            actorEntity.name = presetData.Name;
            actorEntity.GetComponent<ActorProfileComponent>().SetFromActorProfileData(presetData);
            await scene.CreateSceneElement(actorEntity);

            // Queued only after CreateSceneElement has completed, so the entity is already part of
            // the scene when it is selected and shown from the front camera view.
            AsyncThread.RunOnMainThread(() =>
            {
                ScenePresenter.instance.SelectSceneItem(actorEntity);
                StudioUIManager.FireOnCameraViewActor(new CameraViewActorArgs(actorEntity,
                    FixedCameraViews.Front, false));
                StudioUIManager.FireOnSaveActorProfile();
            }, 0.05f);
            _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.ACTOR_ADDED_FROM_PRESET);
        }

        public bool HasSavedPresets => actorProfilePresets.Count > 0;
        /// <summary>
        /// True at 50 presets or more: with 49 it is false, with 50 it is true.
        /// </summary>
        public bool HasMaxPresets => actorProfilePresets.Count >= MAX_PRESETS;
        public int UsedPresets => actorProfilePresets.Count;
    }
}
