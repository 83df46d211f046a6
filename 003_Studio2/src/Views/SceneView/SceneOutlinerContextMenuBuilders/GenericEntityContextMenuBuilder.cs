/*
 * Builds the menu of an entity that is not an actor, character or device: rename, reset to world
 * origin, and removal. Removal acts on the entity's root and is gated by the type rule.
 */
using System.Collections.Generic;
using Studio2.Scripts.Models.Sources.ContextMenu;
using StudioRuntimes;
using StudioRuntimes.Utilities;

namespace Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders
{
    /// <summary>Menu of an entity that is no actor, character or device: rename, reset, remove.</summary>
    public class GenericEntityContextMenuBuilder : ContextMenuBuilderBase
    {
        private readonly ISceneOutlinerItem _item;

        public GenericEntityContextMenuBuilder(IStudioScene activeScene, ISceneOutlinerItem item) : base(activeScene)
        {
            _item = item;
        }

        public override List<IContextMenuItem> GetContextMenuItems()
        {
            // The entity is looked up by the item's Guid once, when the menu is built; both
            // actions below act on that instance.
            var entity = ActiveScene.world.GetEntityByGuid(_item.Guid);
            return new List<IContextMenuItem>
            {
                GetRenameItem(_item),
                new ContextMenuItem("Reset to world origin", () => ResetPositionToWorldOrigin(entity), true),
                new ContextMenuDivider(""),
                new ContextMenuItem("Remove from scene", () => ScenePresenter.instance.RequestRemoveEntity(entity.root),
                    _item.ItemType.CanBeDeleted(ActiveScene), iconName_: "delete")
            };
        }
    }
}
