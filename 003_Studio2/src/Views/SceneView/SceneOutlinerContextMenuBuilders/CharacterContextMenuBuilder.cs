/*
 * Builds a character's outliner menu in a fixed order: rename, a visibility submenu when the
 * character is animatable, a camera-follow toggle, two position resets, and removal. The position
 * resets use the base class helpers, and removal asks the presenter to remove the character's root
 * entity.
 */
using System.Collections.Generic;
using Entities;
using Entities.Components.Animation;
using Studio2.Scripts.Models.Sources.ContextMenu;
using StudioRuntimes;
using StudioRuntimes.Utilities;

namespace Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders
{
    /// <summary>Menu of a character: rename, visibility, camera follow, reset position, remove.</summary>
    public class CharacterContextMenuBuilder : ContextMenuBuilderBase
    {
        private readonly ISceneOutlinerItem _item;
        private readonly Entity _characterEntity;

        public CharacterContextMenuBuilder(IStudioScene activeScene, ISceneOutlinerItem item, Entity characterEntity) : base(activeScene)
        {
            _item = item;
            _characterEntity = characterEntity;
        }

        public override List<IContextMenuItem> GetContextMenuItems()
        {
            // Rename always comes first and is always enabled.
            var result = new List<IContextMenuItem> { GetRenameItem(_item) };

            // Without an AnimatableComponent, no visibility submenu is added at all.
            if (_characterEntity.TryGetComponent<AnimatableComponent>(out var animatable))
            {
                // The character is passed as the actor argument with a null character, so the base
                // class adds no "Actor: " or "Character: " prefix to the labels.
                var options = GetVisibilityOptionsForActorCharacter(null, animatable);
                result.Add(new ContextMenuItem("Set visibility", null, options.Count > 0, options));
            }

            // The property pattern also matches items that don't implement IHasCameraFollow, and
            // those always get "Follow with camera".
            result.Add(_item is IHasCameraFollow { IsFollowedByCamera: true }
                ? new ContextMenuItem("Stop camera follow", ScenePresenter.instance.RequestStopCameraFollow, iconName_: "follow-with-camera")
                : new ContextMenuItem("Follow with camera", () => ScenePresenter.instance.RequestCameraFollow(_item), iconName_: "follow-with-camera"));

            result.Add(new ContextMenuItem("Reset to local origin", () => ResetPositionToLocalOrigin(_characterEntity), true));
            result.Add(new ContextMenuItem("Reset to world origin", () => ResetPositionToWorldOrigin(_characterEntity), true));
            result.Add(new ContextMenuDivider(""));
            // Removal targets the root entity, so the whole hierarchy goes. It is gated by the
            // type rule only, not by the element-level live check.
            result.Add(new ContextMenuItem("Remove from scene", () => ScenePresenter.instance.RequestRemoveEntity(_characterEntity.root),
                _item.ItemType.CanBeDeleted(ActiveScene), iconName_: "delete"));
            return result;
        }
    }
}
