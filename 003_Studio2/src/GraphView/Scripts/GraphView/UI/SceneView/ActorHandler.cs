/*
 * Keeps the scene outliner's actor rows in step with the entities of the active scene.
 * CreateActorFromEntity pairs each entity with a UIActor under the entity's guid, adds the row to
 * the view, and registers world change ids for visibility, position and rotation that point back
 * to that guid. RemoveActor undoes each of these steps. World change events and entity renames
 * flow back through the maps to update the matching UIActor, and drops onto a UIActor are routed
 * to live-input pairing or retargeting. SetView and SetActiveScene must be called before actors
 * are created or removed.
 */
using Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Assets.Studio2.Scripts.Utilities;
using Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders;
using Entities;
using Entities.Abstractions.Helper;
using Entities.Animation.Actions.LiveActions;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.Events;
using Entities.Helper;
using Entities.Helper.Enums;
using Entities.Persistence;
using Serilog;
using StudioRuntimes;
using StudioRuntimes.Utilities;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class ActorHandler
    {
        /// <summary>
        /// Raised after a watched AnimatableComponent's visibility value has been copied onto its
        /// UIActor, with that UIActor as the argument.
        /// </summary>
        public event EventHandler<IHasVisibilityState> onVisibilityChanged;
        
        /// <summary>
        /// The two guid maps are filled and emptied together, so a guid in one is expected in the
        /// other; the getters below index them directly and throw KeyNotFoundException for an
        /// unknown guid.
        /// </summary>
        private readonly Dictionary<Guid, UIActor> _guidToUIActorDict = new Dictionary<Guid, UIActor>();
        private readonly Dictionary<Guid, Entity> _guidToActorDict = new Dictionary<Guid, Entity>();
        /// <summary>
        /// Maps each world change registration id to the guid of the actor it watches, because the
        /// shared world event carries only the id.
        /// </summary>
        private readonly Dictionary<int, Guid> _changeIdsToGuid = new Dictionary<int, Guid>();

        private StudioRuntimes.IStudioScene _activeScene;
        private ISceneOutlinerView _view;
        private readonly IInputPairingManager _inputPairingManager;
        private readonly ILogger _logger;

        public ActorHandler(IInputPairingManager inputPairingManager)
        {
            _logger = Logger.GetLogger<ActorHandler>();
            _inputPairingManager = inputPairingManager;
        }

        public void SetView(ISceneOutlinerView view)
        {
            _view = view;
        }

        public void SetActiveScene(StudioRuntimes.IStudioScene scene)
        {
            _activeScene = scene;
        }

        /// <summary>
        /// Empties the maps only; change ids stay registered with the world, rename handlers stay
        /// attached and rows stay in the view, since those steps are undone only in RemoveActor.
        /// </summary>
        public void ClearActorDictionaries()
        {
            _guidToUIActorDict.Clear();
            _guidToActorDict.Clear();
            _changeIdsToGuid.Clear();
        }

        public UIActor GetUIActorWithGuid(Guid guid)
        {
            return _guidToUIActorDict[guid];
        }

        public Entity GetEntityFromGuid(Guid guid)
        {
            return _guidToActorDict[guid];
        }

        /// <summary>
        /// Adds an actor to the hiearchy from a given Entity.
        /// </summary>
        /// <param name="entity">The entity to convert to an actor.</param>
        /// <returns>The UIActor that was added to the hierarchy.</returns>
        public UIActor CreateActorFromEntity(Entity entity)
        {
            // Convert entity to UIActor
            var uiActor = new UIActor(entity.name, entity.guid, DragAndDropReceived);

            // The UIActor was given DragAndDropReceived as its drop callback above. A duplicate
            // entity guid makes Dictionary.Add throw here, before the row reaches the view.
            _guidToUIActorDict.Add(entity.guid, uiActor);
            _guidToActorDict.Add(uiActor.Guid, entity);

            _view.AddOutlinerItem(uiActor);

            entity.onEntityRenamed += Entity_onEntityRenamed;

            // Register
            var world = _activeScene.world;

            // Removing before adding keeps exactly one subscription of this handler on the world
            // however many actors are created, so each change event is handled once.
            world.OnComponentPropertyValueChanged -= World_OnComponentPropertyValueChanged;
            world.OnComponentPropertyValueChanged += World_OnComponentPropertyValueChanged;
            var changeIds = new List<int>();

            if (entity.TryGetComponent(out AnimatableComponent animatableComponent))
            {
                changeIds.Add(world.RegisterComponentPropertyValueChange(animatableComponent, nameof(AnimatableComponent.entityVisibilityState)));
            }

            if (entity.TryGetComponent(out TransformComponent transformComponent))
            {
                changeIds.Add(world.RegisterComponentPropertyValueChange(transformComponent, nameof(transformComponent.localPosition)));
                changeIds.Add(world.RegisterComponentPropertyValueChange(transformComponent, nameof(transformComponent.localRotationEuler)));
            }

            // An entity with both components gets three ids, for example 7 for visibility and 8
            // and 9 for position and rotation, all mapped to its guid; scale is not watched for
            // actors. TryAdd leaves an id that is already mapped pointing at its first guid.
            foreach (var changeId in changeIds)
            {
                _changeIdsToGuid.TryAdd(changeId, uiActor.Guid);
            }

            return uiActor;
        }

        public void RemoveActor(UIActor actor)
        {
            // The entity lookup must run before the maps are cleared below, and throws if the
            // actor was never created through this handler.
            GetEntityFromGuid(actor.Guid).onEntityRenamed -= Entity_onEntityRenamed;
            // Clears the back-reference on the object this actor is retargeted to, so it no longer
            // points at a removed actor.
            actor.RetargetedTo?.SetRetargetedTo(null);

            // Unregister
            var world = _activeScene.world;
            // Count is read before this actor is removed, so 1 means it is the last actor; with
            // two actors present the subscription stays.
            if (_guidToUIActorDict.Count == 1)
                world.OnComponentPropertyValueChanged -= World_OnComponentPropertyValueChanged;

            // ToList takes a snapshot so entries can be removed from the map inside the loop.
            var registeredChangeIds = _changeIdsToGuid
                .Where(x => x.Value == actor.Guid)
                .ToList();

            foreach (var changeIdPair in registeredChangeIds)
            {
                world.UnRegisterComponentPropertyValueChange(changeIdPair.Key);
                _changeIdsToGuid.Remove(changeIdPair.Key);
            }

            _guidToUIActorDict.Remove(actor.Guid);
            _guidToActorDict.Remove(actor.Guid);
            _view.RemoveOutlinerItem(actor);
        }

        /// <summary>
        /// Only asks the scene to rename; the row's label changes later through
        /// Entity_onEntityRenamed when the entity raises onEntityRenamed.
        /// </summary>
        public void RenameEntityInScene(RenameEntryArgs renameArgs)
        {
            var entityToChange = _guidToActorDict[renameArgs.Entry.Guid];
            _activeScene.RenameEntity(entityToChange, renameArgs.NewName);
        }

        private void Entity_onEntityRenamed(object sender, string e)
        {
            // The new name is read from the sender entity rather than from the event string.
            var senderAsEntity = sender as Entity;
            GetUIActorWithGuid(senderAsEntity.guid).SetName(senderAsEntity.name);
        }

        private void World_OnComponentPropertyValueChanged(object sender, ComponentPropertyChangedEvent args)
        {
            // Ids not in the map belong to other subscribers of the same world event and are
            // ignored.
            if (!_changeIdsToGuid.TryGetValue(args.Key, out var guid))
                return;

            var uiActor = GetUIActorWithGuid(guid);
            // Visibility changes copy the new value onto the row and raise onVisibilityChanged;
            // position and rotation changes only refresh the transform handles. With the example
            // ids above, key 8 takes the TransformComponent branch. The default case is reached
            // only if a mapped id belongs to a component of another type.
            switch (args.Component)
            {
                case AnimatableComponent:
                    uiActor.SetVisibilityState((EntityVisibilityState)args.Value);
                    onVisibilityChanged?.Invoke(this, uiActor);
                    break;
                case TransformComponent:
                    SceneTransformHelper.TryUpdateTransformHandles(uiActor);
                    break;
                default:
                    throw new NotImplementedException(args.Component.GetType().ToString());
            }
        }

        /// <summary>
        /// Pairs a dropped live input with an actor or retargets an actor to a dropped character
        /// </summary>
        private async Task DragAndDropReceived(DragAndDropOperationEventArgs dragAndDropArgs, UIActor actorThatReceived)
        {
            // The NewtonComponent is fetched before the switch and used by the three input cases;
            // the character case works on the entity itself.
            var entity = _guidToActorDict[actorThatReceived.Guid];
            var newtonComponent = entity.GetComponent<NewtonComponent>();

            // Each case wraps any failure in an ErrorCodeException with its own code, so callers
            // can tell which kind of drop failed; unlisted drop types are ignored.
            switch (dragAndDropArgs.operationType)
            {
                case DragAndDropObjectType.INPUT_DEVICE_BODY:
                    try
                    {
                        BodyCaptureLiveAction bodyCaptureLiveAction = dragAndDropArgs.sender.BodyCaptureLiveActionToSend;
                        await ScenePresenter.instance.PairLiveInputWithActor(newtonComponent, bodyCaptureLiveAction.GetLiveInputComponent<BaseLiveInputComponent>(), false);
                    }
                    catch (Exception e)
                    {
                        throw new ErrorCodeException(ErrorCode.PAIR_BODY_TO_ACTOR_FAILED, e);
                    }
                    break;
                case DragAndDropObjectType.INPUT_DEVICE_HAND_LEFT:
                // Left and right hand drops take the same path, pairing the sender's smartglove
                // live input.
                case DragAndDropObjectType.INPUT_DEVICE_HAND_RIGHT:
                    try
                    {
                        SmartgloveLiveAction smartgloveLiveAction = dragAndDropArgs.sender.SmartgloveLiveActionToSend;
                        await ScenePresenter.instance.PairLiveInputWithActor(newtonComponent, smartgloveLiveAction.GetLiveInputComponent<SmartglovesComponent>(), false);
                    }
                    catch (Exception e)
                    {
                        throw new ErrorCodeException(ErrorCode.PAIR_HAND_TO_ACTOR_FAILED, e);
                    }
                    break;
                case DragAndDropObjectType.INPUT_DEVICE_FACE:
                    try
                    {
                        FaceCaptureLiveAction faceCaptureLiveAction = dragAndDropArgs.sender.FaceCaptureLiveActionToSend;
                        await ScenePresenter.instance.PairLiveInputWithActor(newtonComponent, faceCaptureLiveAction.GetLiveInputComponent<FaceCaptureComponent>(), false);
                    }
                    catch (Exception e)
                    {
                        throw new ErrorCodeException(ErrorCode.PAIR_FACE_TO_ACTOR_FAILED, e);
                    }
                    break;
                case DragAndDropObjectType.CHARACTER:
                    try
                    {
                        StudioRetargetingHelper.RetargetActorToCharacter(_activeScene, entity, dragAndDropArgs.sender.CharacterObjectToSend);
                    }
                    catch (Exception e)
                    {
                        throw new ErrorCodeException(ErrorCode.RETARGET_ACTOR_FAILED, e);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The query is deferred, so it reads the actor map each time it is enumerated rather than
        /// when this method returns. The filter keeps only entities that have a NewtonComponent,
        /// which Select then fetches again.
        /// </summary>
        public IEnumerable<NewtonComponent> GetCoilProConnectedActors()
        {
            return _guidToActorDict.Values
                .Where(x => x.TryGetComponent(out NewtonComponent newtonComponent) &&
                            CoilProHelper.IsCoilProConnected(newtonComponent, out CoilProComponent c))
                .Select(x => x.GetComponent<NewtonComponent>());
        }

        /// <summary>
        /// Returns a new list, so later adds or removals do not change it.
        /// </summary>
        public List<Entity> GetActorsInScene()
        {
            return _guidToActorDict.Values.ToList();
        }

        public List<UIActor> GetUIActorsInScene()
        {
            return _guidToUIActorDict.Values.ToList();
        }

        /// <summary>
        /// Looks only at the given list, not the handler's maps; an empty list gives false.
        /// </summary>
        public bool IsAnyActorOrRetargetedCharacterVisible(List<UIActor> pairedActors)
        {
            return pairedActors.Exists(x => x.IsSelfOrCharacterVisible());
        }
        
        /// <summary>
        /// The built menu items are set on the item rather than returned.
        /// </summary>
        public void GetContextMenuItems(ISceneOutlinerItem sceneOutlinerItem)
        {
            var entity = _guidToActorDict[sceneOutlinerItem.Guid];

            var builder = new ActorContextMenuBuilder(_inputPairingManager, _activeScene, entity, sceneOutlinerItem);
            sceneOutlinerItem.SetContextMenuItems(builder.GetContextMenuItems());
        }
    }
}
