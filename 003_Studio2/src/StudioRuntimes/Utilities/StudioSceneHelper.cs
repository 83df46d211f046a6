/*
 * Sorts scene elements into SceneElementType and decides whether the user may delete one. The type
 * rule refuses deletion while the world animator records, when there is no scene, and for live
 * inputs and undefined elements. The element overload applies that rule first, then also refuses
 * entities marked live and actor clips that are live clips.
 */
using Entities;
using Entities.Animation.ClipPlayer;
using Entities.Components;
using Entities.Components.LiveInput;
using EntityTypes.Enums;

namespace StudioRuntimes.Utilities
{
    public static class StudioSceneHelper
    {
        /// <summary>
        /// The arms are tried top down, so the first matching component wins. An entity with both a
        /// NewtonComponent and a HumanoidComponent counts as an Actor. An entity with none of the
        /// listed components is a GenericEntity.
        /// </summary>
        public static SceneElementType GetSceneElementType(ISceneElement element) => element switch
        {
            IClipPlayer => SceneElementType.Clip,
            Entity entity when entity.TryGetComponent<NewtonComponent>(out _) => SceneElementType.Actor,
            Entity entity when entity.TryGetComponent<HumanoidComponent>(out _) => SceneElementType.Character,
            Entity entity when entity.TryGetComponent<CoilProComponent>(out _) => SceneElementType.CoilPro,
            Entity entity when entity.TryGetComponent<BaseLiveInputComponent>(out _) => SceneElementType.LiveInput,
            Entity => SceneElementType.GenericEntity,
            _ => SceneElementType.NotDefined
        };

        /// <summary>Nothing is deleted while recording; a live device or live clip goes away with its device, not by deleting.</summary>
        public static bool CanBeDeleted(ISceneElement element, IStudioScene scene)
        {
            // A null element is never deletable; otherwise the element's type must pass the scene
            // rule below.
            if (element == null || !CanBeDeleted(GetSceneElementType(element), scene))
                return false;

            // Elements that are neither entities nor actor clips have no live check and pass once
            // the type rule has passed.
            return element switch
            {
                Entity entity => !entity.isLive,
                Entities.Animation.ActorClip clip => !clip.IsLiveClip(),
                _ => true
            };
        }

        /// <summary>
        /// As an extension method, menus can call it on an item's type alone. Example: an Actor in
        /// an idle scene passes, the same Actor while recording does not, and a LiveInput never
        /// does.
        /// </summary>
        public static bool CanBeDeleted(this SceneElementType type, IStudioScene scene) =>
            scene != null && !scene.worldAnimatorController.isRecording
                          && type != SceneElementType.LiveInput && type != SceneElementType.NotDefined;
    }
}
