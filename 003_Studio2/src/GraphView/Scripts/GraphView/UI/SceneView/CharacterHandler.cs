/*
 * Keeps the scene outliner's character rows in step with the entities of the active scene, much
 * like the actor handler, but with characters as drag sources rather than drop targets.
 * ConvertEntityToUICharacter builds each UICharacter and fills both guid maps.
 * CreateCharacterFromEntity then adds the row to the view and registers world change ids for
 * visibility, position, rotation and scale, which the shared world event maps back to a row.
 * RemoveCharacter undoes these steps, and the visibility methods read the state straight from the
 * entities. SetView and SetActiveScene must be called first.
 */
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Assets.Studio2.Scripts.Utilities;
using Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders;
using Entities;
using Entities.Abstractions.Helper;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Events;
using Entities.Helper.Enums;
using Entities.Persistence;
using Serilog;
using StudioRuntimes;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;
using Studio2.Scripts.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class CharacterHandler
    {
        public event EventHandler<IHasVisibilityState> onVisibilityChanged;
        
        private readonly Dictionary<Guid, UICharacter> _guidToUICharacterDict = new Dictionary<Guid, UICharacter>();
        private readonly Dictionary<Guid, Entity> _guidToCharacterDict = new Dictionary<Guid, Entity>();
        /// <summary>
        /// Maps world change registration ids to character guids, so the world event, which carries
        /// only an id, reaches one UICharacter.
        /// </summary>
        private readonly Dictionary<int, Guid> _changeIdsToGuid = new Dictionary<int, Guid>();

        private IStudioScene _activeScene;
        private ISceneOutlinerView _view;
        
        private readonly ILogger _logger;

        
        public CharacterHandler()
        {
            _logger = Logger.GetLogger<CharacterHandler>();
        }
        
        public void SetView(ISceneOutlinerView view)
        {
            _view = view;
        }

        public void SetActiveScene(IStudioScene scene)
        {
            _activeScene = scene;
        }

        /// <summary>
        /// Empties the maps only; world registrations, rename handlers and view rows are left as
        /// they are.
        /// </summary>
        public void ClearEntityDictionaries()
        {
            _guidToUICharacterDict.Clear();
            _guidToCharacterDict.Clear();
            _changeIdsToGuid.Clear();
        }

        public UICharacter GetUICharacterWithGuid(Guid guid)
        {
            return _guidToUICharacterDict[guid];
        }

        public Entity GetEntityFromGuid(Guid guid)
        {
            return _guidToCharacterDict[guid];
        }

        public List<UICharacter> GetUICharactersInScene()
        {
            return _guidToUICharacterDict.Values.ToList();
        }

        public UICharacter CreateCharacterFromEntity(Entity entity)
        {
            // Convert entity to UICharacter
            UICharacter uiCharacter = ConvertEntityToUICharacter(entity);
            // The map entries come from ConvertEntityToUICharacter, which throws on a duplicate
            // guid before the row is shown.
            _view.AddOutlinerItem(uiCharacter);
            entity.onEntityRenamed += Entity_onEntityRenamed;

            // Register
            var world = _activeScene.world;
            // Removing before adding keeps a single subscription of this handler however many
            // characters are created.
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
                changeIds.Add(world.RegisterComponentPropertyValueChange(transformComponent, nameof(transformComponent.localScale)));
            }

            // A character with both components gets four ids, for example 3 for visibility and 4,
            // 5 and 6 for position, rotation and scale, all mapped to its guid.
            foreach (var changeId in changeIds)
            {
                _changeIdsToGuid.TryAdd(changeId, uiCharacter.Guid);
            }
            
            return uiCharacter;
        }

        public void RemoveCharacter(UICharacter character)
        {
            GetEntityFromGuid(character.Guid).onEntityRenamed -= Entity_onEntityRenamed;
            // Clears the back-reference held by the object this character is retargeted to.
            character.RetargetedTo?.SetRetargetedTo(null);

            // Unregister
            var world = _activeScene.world;
            // Read before removal, so 1 means the last character is going; only then is the world
            // subscription dropped.
            if (_guidToUICharacterDict.Count == 1)
                world.OnComponentPropertyValueChanged -= World_OnComponentPropertyValueChanged;

            // ToList takes a snapshot so entries can be removed from the map inside the loop.
            var registeredChangeIds = _changeIdsToGuid
                .Where(x => x.Value == character.Guid)
                .ToList();

            foreach (var changeIdPair in registeredChangeIds)
            {
                world.UnRegisterComponentPropertyValueChange(changeIdPair.Key);
                _changeIdsToGuid.Remove(changeIdPair.Key);
            }

            _guidToUICharacterDict.Remove(character.Guid);
            _guidToCharacterDict.Remove(character.Guid);
            _view.RemoveOutlinerItem(character);
        }

        /// <summary>
        /// Fills the guid maps for each entity but adds no rows, rename handlers or change
        /// registrations. An entity whose guid is already mapped makes Dictionary.Add throw partway
        /// through the list, leaving the earlier ones mapped.
        /// </summary>
        public List<UICharacter> ConvertEntityToUICharacter(List<Entity> entities)
        {
            List<UICharacter> uiCharacters  = new List<UICharacter>();
            foreach (var entity in entities)
            {
                uiCharacters.Add(ConvertEntityToUICharacter(entity));
            }
            return uiCharacters;
        }

        public void RenameEntityInScene(RenameEntryArgs renameArgs)
        {
            var entityToChange = _guidToCharacterDict[renameArgs.Entry.Guid];
            _activeScene.RenameEntity(entityToChange, renameArgs.NewName);
        }

        private void Entity_onEntityRenamed(object sender, string e)
        {
            // SetName is called through ISceneOutlinerItem, and the new name is taken from the
            // sender entity.
            var senderAsEntity = sender as Entity;
            ((ISceneOutlinerItem)GetUICharacterWithGuid(senderAsEntity.guid)).SetName(senderAsEntity.name);
        }

        private void World_OnComponentPropertyValueChanged(object sender, ComponentPropertyChangedEvent args)
        {
            // Ids not in the map were registered by other subscribers of the same world event and
            // are ignored.
            if (!_changeIdsToGuid.TryGetValue(args.Key, out var guid))
                return;

            var uiCharacter = GetUICharacterWithGuid(guid);
            // Visibility changes update the row and raise onVisibilityChanged; all three transform
            // properties only refresh the handles.
            switch (args.Component)
            {
                case AnimatableComponent:
                    uiCharacter.SetVisibilityState((EntityVisibilityState)args.Value);
                    onVisibilityChanged?.Invoke(this, uiCharacter);
                    break;
                case TransformComponent:
                    SceneTransformHelper.TryUpdateTransformHandles(uiCharacter);
                    break;
                default:
                    throw new NotImplementedException(args.Component.GetType().ToString());
            }
        }
        
        private UICharacter ConvertEntityToUICharacter(Entity entity)
        {
            // Marks the row as a drag source of type CHARACTER carrying the entity; the other
            // sender slots stay null.
            var dragAndDropSenderArgs = new DragAndDropSenderInitializationArgs(DragAndDropObjectType.CHARACTER, null, null, null, null, null, entity);
            var uiCharacter = new UICharacter(entity.name, entity.guid, dragAndDropSenderArgs);

            _guidToUICharacterDict.Add(entity.guid, uiCharacter);
            _guidToCharacterDict.Add(uiCharacter.Guid, entity);
            return uiCharacter;
        }

        public void GetContextMenuItems(ISceneOutlinerItem sceneLeftPanelItem)
        {
            var entity = _guidToCharacterDict[sceneLeftPanelItem.Guid];
            var builder = new CharacterContextMenuBuilder(_activeScene, sceneLeftPanelItem, entity);
            // The built menu items are set on the item rather than returned.
            sceneLeftPanelItem.SetContextMenuItems(builder.GetContextMenuItems());
        }

        public void UpdateVisibilityStateOfAllCharacters()
        {
            // Iterates the map directly, so nothing in the loop may add or remove characters.
            foreach (var characterDictEntry in _guidToUICharacterDict.Values)
            {
                SetCharacterVisibilityStateFromEntity(characterDictEntry);
            }
        }

        public void SetCharacterVisibilityStateFromEntity(UICharacter character)
        {
            // Reads visibility through GetComponentInChildren, which can find the component on a
            // child entity, while the registration in CreateCharacterFromEntity watches only the
            // entity's own component.
            EntityVisibilityState entityVisibilityState = GetEntityFromGuid(character.Guid).GetComponentInChildren<AnimatableComponent>().entityVisibilityState;
            character.SetVisibilityState(entityVisibilityState);
        }
    }
}
