/*
 * Builds a clip folder's menu: rename, then two delete entries that differ only in whether the
 * folder's contents are removed too. Deleting with contents is enabled only when the folder is
 * populated, and plain deletion is always offered.
 */
using System.Collections.Generic;
using Entities;
using Studio2.Scripts.Models.Sources.ContextMenu;
using StudioRuntimes;

namespace Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders
{
    /// <summary>Menu of a clip folder: rename; delete the folder keeping its clips, or with them.</summary>
    public class FolderContextMenuBuilder : ContextMenuBuilderBase
    {
        private readonly ISceneOutlinerItem _item;
        private readonly StudioFolder _folder;

        public FolderContextMenuBuilder(ISceneOutlinerItem item, StudioFolder folder, IStudioScene activeScene) : base(activeScene)
        {
            _item = item;
            _folder = folder;
        }

        public override List<IContextMenuItem> GetContextMenuItems()
        {
            return new List<IContextMenuItem>
            {
                GetRenameItem(_item),
                new ContextMenuDivider(""),
                new ContextMenuItem("Delete folder", () => ScenePresenter.instance.RequestRemoveFolder(_folder, false), iconName_: "delete"),
                new ContextMenuItem("Delete folder and contents", () => ScenePresenter.instance.RequestRemoveFolder(_folder, true),
                    _folder.IsPopulated(), iconName_: "delete")
            };
        }
    }
}
