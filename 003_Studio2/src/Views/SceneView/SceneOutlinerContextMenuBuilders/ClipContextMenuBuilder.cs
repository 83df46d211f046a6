/*
 * Builds a clip's outliner menu: open or close, depending on whether it is the active clip;
 * rename; a folder submenu; an actor-target submenu; and removal. The folder submenu offers every
 * scene folder except the clip's current one, plus "No folder" only while the clip sits in a
 * folder. The actor submenu appears only when the clip has motions. Removal is gated by the
 * element-level check, which also refuses live clips.
 */
using System;
using System.Collections.Generic;
using Entities;
using Entities.Abstractions.Generics;
using Entities.Animation.ClipPlayer;
using Studio2.Scripts.Models.Sources.ContextMenu;
using StudioRuntimes;
using StudioRuntimes.Utilities;

namespace Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders
{
    /// <summary>Menu of a clip: open or close it, rename, move to a folder, target actor of its motions, remove.</summary>
    public class ClipContextMenuBuilder : ContextMenuBuilderBase
    {
        private readonly UIClip _uiClip;
        private readonly IClipPlayer _clipPlayer;
        private readonly List<StudioFolder> _foldersInScene;
        private readonly List<UIActor> _actorsInScene;

        public ClipContextMenuBuilder(UIClip uiClip, IClipPlayer clipPlayer, IStudioScene activeScene, List<StudioFolder> foldersInScene, List<UIActor> actorsInScene)
            : base(activeScene)
        {
            _uiClip = uiClip;
            _clipPlayer = clipPlayer;
            _foldersInScene = foldersInScene;
            _actorsInScene = actorsInScene;
        }

        public override List<IContextMenuItem> GetContextMenuItems()
        {
            var result = new List<IContextMenuItem>
            {
                _uiClip.IsActiveClip
                    ? new ContextMenuItem("Close clip", ScenePresenter.instance.DeselectActiveClip)
                    : new ContextMenuItem("Open clip", () => ScenePresenter.instance.SetActiveClip(_uiClip)),
                GetRenameItem(_uiClip)
            };

            // For example, a clip in folder A, in a scene with folders A and B, gets "No folder"
            // and "B".
            var folderOptions = new EventList<IContextMenuItem>();
            if (_uiClip.CurrentFolder != null)
                folderOptions.Add(new ContextMenuItem("No folder", async () => await ActiveScene.UpdateAssetToFolder(_clipPlayer, null)));
            foreach (StudioFolder folder in _foldersInScene)
            {
                // The current folder is matched by Guid against the folder id and skipped, so
                // moving into the same folder is never offered.
                if (_uiClip.CurrentFolder?.Guid == new Guid(folder.folderId.Value))
                    continue;
                folderOptions.Add(new ContextMenuItem(folder.name, async () => await ActiveScene.UpdateAssetToFolder(_clipPlayer, folder)));
            }
            // The submenu is disabled when empty, e.g. a clip outside any folder in a scene with
            // no folders.
            result.Add(new ContextMenuItem("Move to folder", null, folderOptions.Count > 0, folderOptions));

            // With no motions there is nothing to target, so the submenu is omitted rather than
            // disabled.
            if (_uiClip.ClipMotionsCount > 0)
            {
                var actorOptions = new EventList<IContextMenuItem>();
                foreach (UIActor actor in _actorsInScene)
                {
                    actorOptions.Add(new ContextMenuItem(actor.Name, () =>
                    {
                        // Each option sets every motion of the clip to the same actor, one
                        // presenter call per motion.
                        foreach (UIClipMotion motion in _uiClip.ClipMotions)
                            ScenePresenter.instance.SetClipMotionActorTarget(motion, actor);
                    }));
                }
                // The submenu is disabled when the scene has no actors.
                result.Add(new ContextMenuItem("Set target actor", null, actorOptions.Count > 0, actorOptions));
            }

            result.Add(new ContextMenuDivider(""));
            // Uses the element overload, so a live clip or a recording scene disables removal.
            result.Add(new ContextMenuItem("Remove from scene", () => ScenePresenter.instance.RequestRemoveClip(_clipPlayer),
                StudioSceneHelper.CanBeDeleted(_clipPlayer, ActiveScene), iconName_: "delete"));
            return result;
        }
    }
}
