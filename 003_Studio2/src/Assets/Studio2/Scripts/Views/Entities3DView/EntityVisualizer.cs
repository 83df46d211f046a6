/*
 * Builds one child GameObject with a VisualizedEntity per entity handed to OnEntityCreated and
 * keeps it in a dictionary; every public lookup goes through entity.root, so any entity in a
 * hierarchy reaches its root's visual. LoadScene must run before the other calls, because it sets
 * LoadedScene, which new visuals take for their mouse handling. Selection, outline, connection and
 * bounding-box calls only flip flags on the stored visuals. The mode methods recompute the hidden
 * state of every visual from one set of shown roots, and they only ever hide actors and
 * characters.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Entities;
using Entities.Animation.ClipPlayer;
using Entities.Components.LiveInput;
using Entities.Helper;
using EntityTypes.Enums;
using StudioRuntimes;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.Entities3DView
{
    /// <summary>
    /// Keeps a <see cref="VisualizedEntity"/> for every root entity of the loaded scene and sets what the 3D view shows of them:
    /// selection, outlines, and which entities a mode (recording, clip isolation) hides. A Coil Pro's visual holds its
    /// <see cref="CoilProVisualization"/>, built from the coil's floor gradient and inner radius prefabs.
    /// </summary>
    public partial class EntityVisualizer : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so it is null before then; if several instances exist, it points to
        /// the one that awoke last.
        /// </summary>
        public static EntityVisualizer Instance { get; private set; }

        /// <summary>
        /// Keyed by the entity passed to OnEntityCreated; LoadScene passes only root entities.
        /// </summary>
        private readonly Dictionary<Entity, VisualizedEntity> _visualizedEntities = new Dictionary<Entity, VisualizedEntity>();

        [SerializeField] private GameObject coilFloorGradientPrefab;
        [SerializeField] private GameObject coilInnerRadiusPrefab;

        public IStudioScene LoadedScene { get; private set; }
        public Entity SelectedEntity { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        public bool TryGetVisualizedEntity(Entity entity, out VisualizedEntity visualizedEntity) =>
            _visualizedEntities.TryGetValue(entity.root, out visualizedEntity);

        public void LoadScene(IStudioScene scene)
        {
            // Clears the previous scene first, so its visuals and its selection never mix with the
            // new ones; loading the same scene again rebuilds every visual.
            UnloadScene();
            LoadedScene = scene;
            foreach (Entity entity in scene.world.RootEntities)
                OnEntityCreated(entity);
        }

        public void UnloadScene()
        {
            // The keys are copied because OnEntityRemoved removes entries from the dictionary
            // while this loop runs.
            foreach (Entity entity in _visualizedEntities.Keys.ToList())
                OnEntityRemoved(entity);
            LoadedScene = null;
            SelectedEntity = null;
        }

        public void OnEntityCreated(Entity entity)
        {
            // A second creation of the same entity is ignored and keeps the existing visual.
            if (_visualizedEntities.ContainsKey(entity))
                return;
            var go = new GameObject(entity.name);
            go.transform.SetParent(transform);
            if (entity.GetEntityType() is not (EntityType.GenericEntity or EntityType.Device))   // as the entity's prefab: clicks select it, drops reach an actor; a device has no outliner item of its own
                go.AddComponent<EntityMouseBehaviours>().Initialize(entity, go.AddComponent<DragAndDropReceiver3D>(), LoadedScene);
            var visualizedEntity = go.AddComponent<VisualizedEntity>();
            visualizedEntity.Initialize(entity);
            if (entity.TryGetComponent<CoilProComponent>(out _))
            {
                // The coil visualization must be added before ApplyCoilVisibility, which fetches
                // it with GetComponent and uses it without a null check.
                go.AddComponent<CoilProVisualization>().Initialize(visualizedEntity, coilFloorGradientPrefab, coilInnerRadiusPrefab);
                visualizedEntity.ApplyCoilVisibility();
            }
            _visualizedEntities[entity] = visualizedEntity;
        }

        public void OnEntityRemoved(Entity entity)
        {
            // Unknown entities return quietly; Destroy then triggers VisualizedEntity.OnDestroy,
            // which unregisters its world listeners.
            if (!_visualizedEntities.Remove(entity, out var visualizedEntity))
                return;
            // Keeps SelectedEntity from pointing at an entity whose visual is gone.
            if (SelectedEntity == entity)
                SelectedEntity = null;
            Destroy(visualizedEntity.gameObject);
        }

        public void SelectEntity(Entity entity)
        {
            // The root is stored, so selecting a child of actor A marks A's visual; passing null
            // deselects every visual.
            SelectedEntity = entity?.root;
            foreach (var pair in _visualizedEntities)
                pair.Value.SetSelected(pair.Key == SelectedEntity);
        }

        public void SetOutlineStateForEntity(Entity entity, bool isOutlined)
        {
            if (TryGetVisualizedEntity(entity, out var visualizedEntity))
                visualizedEntity.SetOutlined(isOutlined);
        }

        public void DisableOutlineForEveryEntity()
        {
            foreach (var visualizedEntity in _visualizedEntities.Values)
                visualizedEntity.SetOutlined(false);
        }

        /// <summary>Only entities that are visible may have their visibility state changed by the user.</summary>
        public bool CanSetVisibilityState(Entity entity) =>
            TryGetVisualizedEntity(entity, out var visualizedEntity) && !visualizedEntity.IsHiddenByMode;

        /// <summary>While recording, only the recorded entities (and devices) stay shown.</summary>
        public void SetRecordingVisibility(bool isRecording, IEnumerable<Entity> entitiesBeingRecorded) =>
            ShowOnlyTheseAnimatedEntities(isRecording, entitiesBeingRecorded);

        private void ShowOnlyTheseAnimatedEntities(bool isActive, IEnumerable<Entity> entitiesShown)
        {
            // A null list counts as empty, so with isActive true every actor and character is
            // hidden. Example: three actors and a coil, two actors recorded, gives one hidden
            // actor while the coil stays shown.
            var shown = new HashSet<Entity>(entitiesShown?.Select(x => x.root) ?? Enumerable.Empty<Entity>());
            foreach (var pair in _visualizedEntities)
                pair.Value.SetHiddenByMode(isActive && IsAnimated(pair.Key) && !shown.Contains(pair.Key));
        }

        /// <summary>In clip isolation only the entities the active clip animates stay shown.</summary>
        public void SetIsolationModeVisibility(bool isInIsolationMode, IClipPlayer activeClip)
        {
            var targets = new HashSet<Entity>();
            // With isolation on but no clip, targets stays empty and every actor and character is
            // hidden. This method and SetRecordingVisibility write the same flag, so the later
            // call overrides the earlier one.
            if (isInIsolationMode && activeClip != null)
                foreach (Entity entity in _visualizedEntities.Keys)
                    if (activeClip.IsEntityWithGuidInClip(entity.guid))
                        targets.Add(entity);
            foreach (var pair in _visualizedEntities)
                pair.Value.SetHiddenByMode(isInIsolationMode && IsAnimated(pair.Key) && !targets.Contains(pair.Key));
        }

        public void SetCoilConnectionStatus(Entity coil, bool isConnected)
        {
            if (TryGetVisualizedEntity(coil, out var visualizedEntity))
                visualizedEntity.SetConnected(isConnected);
        }

        public void SetAffectedTransformsForCoilDevice(Entity coil, List<SmartglovesComponent> smartgloves)
        {
            if (coil == null || !TryGetVisualizedEntity(coil, out var visualizedEntity))
                return;
            // The glove list is replaced wholesale, not merged; a null coil or one without a
            // visual leaves everything unchanged.
            visualizedEntity.AffectedSmartgloves.Clear();
            visualizedEntity.AffectedSmartgloves.AddRange(smartgloves);
            visualizedEntity.GetComponent<CoilProVisualization>()?.SetAffectedTransformComponents(smartgloves);
        }

        /// <summary>Bounding boxes on the actors the coil tracks, none on the others.</summary>
        public void ShowBoundingBoxForEntities(Entity coil, List<Entity> entities)
        {
            // The coil's own flag is skipped and left as it was.
            var shown = new HashSet<Entity>(entities.Select(x => x.root));
            foreach (var pair in _visualizedEntities)
                if (pair.Key != coil)
                    pair.Value.SetShowsBoundingBox(shown.Contains(pair.Key));
        }

        /// <summary>
        /// Only these two types are ever hidden by a mode; devices and generic entities always stay
        /// shown.
        /// </summary>
        private static bool IsAnimated(Entity entity) =>
            EntityTypeHelper.GetEntityType(entity) is EntityType.Actor or EntityType.Character;
    }
}
