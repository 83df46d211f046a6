/*
 * Keeps two guid-keyed lookups, one of outliner UI items and one of scene entities, in step with
 * the outliner view. Creating an item builds the UI item, registers it in both maps and adds it to
 * the view. Removing one drops it from both maps and from the view. Renaming and context menus
 * resolve an outliner entry back to its entity or the active scene. SetView must be called before
 * creating or removing items, and SetActiveScene before renaming or building menus.
 */
using System;
using System.Collections.Generic;
using Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders;
using Entities;
using Entities.Abstractions.Helper;
using Serilog;
using StudioRuntimes;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class GenericEntityHandler
    {
        private IStudioScene _activeScene;
        private ISceneOutlinerView _view;

        private readonly Dictionary<Guid, UIGenericEntity> _guidToUIGenericEntityDict =
            new Dictionary<Guid, UIGenericEntity>();

        private readonly Dictionary<Guid, Entity> _guidToEntityDict =
            new Dictionary<Guid, Entity>();

        private ILogger _logger;

        public GenericEntityHandler()
        {
            _logger = Logger.GetLogger<GenericEntityHandler>();
        }

        public void SetView(ISceneOutlinerView view) => _view = view;

        public void SetActiveScene(IStudioScene scene) => _activeScene = scene;

        /// <summary>
        /// Only the maps are emptied; items already shown in the view stay there.
        /// </summary>
        public void ClearEntityDictionaries()
        {
            _guidToEntityDict.Clear();
            _guidToUIGenericEntityDict.Clear();
        }

        public UIGenericEntity CreateGenericEntityFromEntity(Entity entity)
        {
            var uiEntity = ConvertEntityToUIGenericEntity(entity);
            _view.AddOutlinerItem(uiEntity);
            return uiEntity;
        }

        public void RemoveGenericEntity(UIGenericEntity uiEntity)
        {
            // Removing an unknown guid does nothing to the maps, but the view is still asked to
            // remove the item.
            _guidToEntityDict.Remove(uiEntity.Guid);
            _guidToUIGenericEntityDict.Remove(uiEntity.Guid);
            _view.RemoveOutlinerItem(uiEntity);
        }

        private UIGenericEntity ConvertEntityToUIGenericEntity(Entity entity)
        {
            var uiEntity = new UIGenericEntity(entity.name, entity.guid);
            // Dictionary.Add throws on a guid that is already registered, so an entity can only be
            // converted again after it has been removed or the maps cleared.
            _guidToUIGenericEntityDict.Add(entity.guid, uiEntity);
            _guidToEntityDict.Add(entity.guid, entity);
            return uiEntity;
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException for a guid this handler never registered.
        /// </summary>
        public Entity GetEntityFromGuid(Guid guid) => _guidToEntityDict[guid];

        public UIGenericEntity GetUIGenericEntryFromGuid(Guid guid) => _guidToUIGenericEntityDict[guid];

        public void RenameEntityInScene(RenameEntryArgs renameEntryArgs)
        {
            // The entry must have been created through this handler, or the lookup throws.
            var entity = _guidToEntityDict[renameEntryArgs.Entry.Guid];
            _activeScene.RenameEntity(entity, renameEntryArgs.NewName);
        }

        public void GetContextMenuItems(ISceneOutlinerItem sceneLeftPanelItem)
        {
            // A new builder is made on each request, so menu items reflect the scene that is
            // active at that moment.
            var menuBuilder = new GenericEntityContextMenuBuilder(_activeScene, sceneLeftPanelItem);
            sceneLeftPanelItem.SetContextMenuItems(menuBuilder.GetContextMenuItems());
        }
    }
}
