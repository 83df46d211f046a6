/*
 * Tracks the CoilPro devices shown in the scene outliner and keeps each device's UI item in step
 * with its entity. CreateUICoilDeviceFromEntity builds a UICoilDevice, keys it by entity guid in
 * three lookups, and registers the component properties to watch with the world. World
 * property-change callbacks and live-action callbacks then copy the new values or live state onto
 * the UI item. RemoveCoilDevice undoes the registrations. SetView and SetActiveScene must be
 * called before any coil is created or removed, because both paths use those fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Studio2.Scripts.Views.Entities3DView;
using Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders;
using Entities;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation.ClipPlayer;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.Events;
using Entities.Persistence.IWorld;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;
using StudioRuntimes;
using StudioRuntimes.TransformHandles;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    /// <summary>
    /// Holds per-scene coil state; ClearDictionaries drops it without unregistering anything from
    /// the world.
    /// </summary>
    public class CoilProHandler
    {
        /// <summary>
        /// The UI item, entity and change-id lists all share the entity guid as key, so a coil is
        /// present in all three or in none.
        /// </summary>
        private readonly Dictionary<Guid, UICoilDevice> _guidToUILiveInputDict = new Dictionary<Guid, UICoilDevice>();
        private readonly Dictionary<Guid, Entity> _guidToEntityDict = new Dictionary<Guid, Entity>();
        /// <summary>
        /// Flat list of every change id registered for every coil, so the world handler can reject
        /// unrelated notifications with one lookup.
        /// </summary>
        private readonly List<int> _changeIds = new List<int>();
        /// <summary>
        /// The slice of _changeIds that belongs to each coil, used to unregister exactly that
        /// coil's ids on removal.
        /// </summary>
        private readonly Dictionary<Guid, List<int>> _guidToChangeIdsDict = new Dictionary<Guid, List<int>>();
        public event EventHandler<UICoilDevice> onLiveStateChanged;
        private IStudioScene _activeScene;
        private ISceneOutlinerView _view;

        public CoilProHandler()
        {
        }

        public void SetView(ISceneOutlinerView view)
        {
            _view = view;
        }

        public void SetActiveScene(IStudioScene scene)
        {
            _activeScene = scene;
        }

        public void ClearDictionaries()
        {
            _guidToUILiveInputDict.Clear();
            _guidToEntityDict.Clear();
            _changeIds.Clear();
            _guidToChangeIdsDict.Clear();
        }

        public UICoilDevice CreateUICoilDeviceFromEntity(Entity entity, IStudioScene activeScene)
        {
            var animatableComponent = entity.GetComponent<AnimatableComponent>();
            var coilProComponent = entity.GetComponent<CoilProComponent>();
            var transformComponent = entity.GetComponent<TransformComponent>();
            var coilAction = GetCoilProLiveAction(entity);

            // Only the parameter is null-checked, but registration below goes through the
            // _activeScene field.
            if (activeScene == null) throw new NullReferenceException(nameof(activeScene));

            var coilDevice = new UICoilDevice(entity.name, entity.guid);

            // Dictionary.Add throws if the same entity guid is added twice, before anything is
            // registered with the world.
            _guidToUILiveInputDict.Add(coilDevice.Guid, coilDevice);
            _guidToEntityDict.Add(coilDevice.Guid, entity);

            UpdateUICoilValuesFromComponent(coilDevice, coilProComponent, animatableComponent);

            IWorldOfEntities world = _activeScene.world;
            // Records where this coil's ids start. For example, with two coils already added (14
            // ids), this is 14, and GetRange(14, 7) copies out the seven ids added below.
            int firstChangeIdIndex = _changeIds.Count;
            _changeIds.Add(world.RegisterComponentPropertyValueChange(animatableComponent, nameof(AnimatableComponent.entityVisibilityState)));
            _changeIds.Add(world.RegisterComponentPropertyValueChange(coilProComponent, nameof(CoilProComponent.IsCaptureSpaceVisible)));
            _changeIds.Add(world.RegisterComponentPropertyValueChange(coilProComponent, nameof(CoilProComponent.UseCustomHeight)));
            _changeIds.Add(world.RegisterComponentPropertyValueChange(coilProComponent, nameof(CoilProComponent.CustomHeight)));
            _changeIds.Add(world.RegisterComponentPropertyValueChange(coilProComponent, nameof(CoilProComponent.IsUpsideDown)));
            _changeIds.Add(world.RegisterComponentPropertyValueChange(transformComponent, nameof(TransformComponent.localPosition)));
            _changeIds.Add(world.RegisterComponentPropertyValueChange(transformComponent, nameof(TransformComponent.localRotationEuler)));
            _guidToChangeIdsDict.Add(coilDevice.Guid, _changeIds.GetRange(firstChangeIdIndex, _changeIds.Count - firstChangeIdIndex));

            // Removing before adding keeps exactly one subscription no matter how many coils are
            // created.
            world.OnComponentPropertyValueChanged -= World_OnComponentPropertyValueChanged;
            world.OnComponentPropertyValueChanged += World_OnComponentPropertyValueChanged;

            coilAction.onDataReceiverLiveStateChanged += CoilProLiveAction_onDataReceiverLiveStateChanged;
            // Pushes the current receiver state onto the new item. SetCoilLiveState only acts when
            // the state differs from the item's.
            SetCoilLiveState(coilAction);

            _view.AddOutlinerItem(coilDevice);

            return coilDevice;
        }

        /// <summary>
        /// The animatable component is optional. When it is null, visibility is left untouched, as
        /// in the world handler, where visibility arrives through its own case.
        /// </summary>
        private void UpdateUICoilValuesFromComponent(UICoilDevice uiCoil, CoilProComponent coilProComponent, AnimatableComponent animatableComponent = null)
        {
            if(animatableComponent != null)
            {
                uiCoil.SetIsCoilVisible(animatableComponent.IsVisible);
            }

            uiCoil.SetIsCoilCaptureSpaceVisible(coilProComponent.IsCaptureSpaceVisible);
            uiCoil.SetCustomHeight(coilProComponent.CustomHeight);
            uiCoil.SetUsesCustomHeight(coilProComponent.UseCustomHeight);
            uiCoil.SetIsInverted(coilProComponent.IsUpsideDown());
        }

        public void RemoveCoilDevice(UICoilDevice coil)
        {
            // Throws KeyNotFoundException if the coil was never added.
            var coilEntity = GetCoilEntityWithGuid(coil.Guid);
            var animatableComponent = coilEntity.GetComponent<AnimatableComponent>();
            coilEntity.GetComponent<TransformComponent>();
            coilEntity.GetComponent<CoilProComponent>();
            var coilAction = _activeScene.world.FindLiveActionFor<CoilProLiveAction>(animatableComponent);
            coilAction.onDataReceiverLiveStateChanged -= CoilProLiveAction_onDataReceiverLiveStateChanged;

            IWorldOfEntities world = _activeScene.world;
            // A count of one means this is the last coil, so the shared world handler is detached
            // before the final removal.
            if (_guidToUILiveInputDict.Count == 1)
                world.OnComponentPropertyValueChanged -= World_OnComponentPropertyValueChanged;
            // Unregisters only this coil's ids and drops them from the flat list so other coils'
            // ids stay valid.
            foreach (var changeId in _guidToChangeIdsDict[coil.Guid])
            {
                world.UnRegisterComponentPropertyValueChange(changeId);
                _changeIds.Remove(changeId);
            }

            _guidToChangeIdsDict.Remove(coil.Guid);
            _guidToEntityDict.Remove(coil.Guid);
            _guidToUILiveInputDict.Remove(coil.Guid);
            _view.RemoveOutlinerItem(coil);
        }

        public bool HasCoilDevices()
        {
            return GetCoilUIDevices().Count > 0;
        }

        public bool HasLiveCoilDevices()
        {
            // True when at least one tracked coil item reports itself as live.
            return GetCoilUIDevices().Where(x => x.IsLive).Count() > 0;
        }

        public UICoilDevice GetUICoilDeviceWithGuid(Guid guid)
        {
            // Throws KeyNotFoundException for an unknown guid; use the Try variant when absence is
            // expected.
            return _guidToUILiveInputDict[guid];
        }

        public bool TryGetUICoilDeviceWithGuid(Guid guid, out UICoilDevice coil)
        {
            return _guidToUILiveInputDict.TryGetValue(guid, out coil);
        }

        public Entity GetCoilEntityWithGuid(Guid guid)
        {
            return _guidToEntityDict[guid];
        }

        public void GetContextMenuItems(ISceneOutlinerItem sceneOutlinerItem)
        {
            // Only coil items are accepted here; any other outliner item type throws.
            if (!(sceneOutlinerItem is UICoilDevice uiCoil))
            {
                throw new InvalidCastException($"Parameter is of type {sceneOutlinerItem.GetType()}; expected {typeof(UICoilDevice)}");
            }

            CoilProContextMenuBuilder builder = new CoilProContextMenuBuilder(uiCoil, _activeScene);
            sceneOutlinerItem.SetContextMenuItems(builder.GetContextMenuItems());
        }

        public List<UICoilDevice> GetCoilUIDevices()
        {
            return _guidToUILiveInputDict.Values.ToList();
        }

        public IFloatChangeHandle GetCoilHeightHandle(UICoilDevice coilDevice, IStudioScene activeScene)
        {
            var coilEntity = GetCoilEntityWithGuid(coilDevice.Guid);
            // The scene creates the handle from the coil's entity, which is resolved by guid and
            // must be tracked.
            return activeScene.RequestHandleForCoilProHeightChange(coilEntity);
        }

        public List<Entity> GetCoilEntities()
        {
            return _guidToEntityDict.Values.ToList();
        }

        public CoilProLiveAction GetCoilProLiveAction(Entity coilEntity)
        {
            var animatableComponent = coilEntity.GetComponent<AnimatableComponent>();
            // Relies on the entity's world being an Entities.Persistence.World, since the cast
            // result is used directly.
            return (coilEntity.world as Entities.Persistence.World).FindLiveActionFor<CoilProLiveAction>(animatableComponent);
        }

        private void CoilProLiveAction_onDataReceiverLiveStateChanged(object sender, bool isLive)
        {
            // When Studio is in clip isolation mode we ignore receiver live state changes while entering it. This prevents the CoilPro from
            // flashing a red and gray color state change when user selects this clip in the outliner panel.
            if (StudioUIManager.uiContextManager.IsInClipIsolationMode.Value)
            {
                return;
            }

            // The isLive argument is not used; the state is re-read from the action, so the item
            // reflects the action's current value.
            var liveAction = sender as CoilProLiveAction;

            if (liveAction == null)
            {
                throw new InvalidCastException($"Expected ender of type {typeof(BaseLiveAction)}");
            }

            SetCoilLiveState(liveAction);
        }

        private void SetCoilLiveState(CoilProLiveAction liveAction)
        {
            // The synced entity's guid must belong to a tracked coil, or the lookup below throws.
            SetCoilLiveState(liveAction.GetSyncedLiveEntity(), liveAction.IsDataReceiverLive());
        }

        private void SetCoilLiveState(Entity entity, bool isLive)
        {
            var coilDevice = _guidToUILiveInputDict[entity.guid];

            // Early return makes this act only on transitions. For example, going false to true
            // updates the item, the visualizer and the event once; a second true does nothing.
            if (coilDevice.IsLive == isLive)
            {
                return;
            }

            coilDevice.SetIsLive(isLive);
            EntityVisualizer.Instance.SetCoilConnectionStatus(entity, isLive);
            onLiveStateChanged?.Invoke(this, coilDevice);
        }

        private void World_OnComponentPropertyValueChanged(object sender, ComponentPropertyChangedEvent args)
        {
            // The world raises this for every registered property, so ids not owned by this
            // handler are ignored.
            if (!_changeIds.Contains(args.Key))
            {
                return;
            }

            // The coil is found through the root entity's guid, while the coil component is read
            // from the component's own entity.
            var coilDevice = _guidToUILiveInputDict[args.Component.entity.root.guid];
            var coilComponent = args.Component.entity.GetComponent<CoilProComponent>();

            switch(args.Component)
            {
                case AnimatableComponent anim:
                    coilDevice.SetIsCoilVisible(anim.IsVisible);
                    break;
                case CoilProComponent coil:
                // Coil and transform changes both refresh every coil field and then the transform
                // handles, because either can move or resize the device.
                case TransformComponent transform:
                    UpdateUICoilValuesFromComponent(coilDevice, coilComponent, null);
                    SceneTransformHelper.TryUpdateTransformHandles(coilDevice);
                    break;
                default:
                    break;
            }
        }

        //If there is a clip passed, set the connected status of all the coils that are connected to the clip player 
        public void UpdateCoilsConnectedState(IClipPlayer clip = null)
        {
            // With a clip, every tracked coil gets the same connected state from the clip. Without
            // one, each coil re-reads its own live action.
            if(clip is object)
            {
                bool isConnected = Entities.Helper.CoilProHelper.IsCoilProConnected(clip, out var coilComponent);
                foreach(var coilEntity in GetCoilEntities())
                {
                    SetCoilLiveState(coilEntity, isConnected);
                }
            }
            else
            {
                foreach (var coilEntity in GetCoilEntities())
                {
                    SetCoilLiveState(GetCoilProLiveAction(coilEntity));
                }
            }
        }
    }
}
