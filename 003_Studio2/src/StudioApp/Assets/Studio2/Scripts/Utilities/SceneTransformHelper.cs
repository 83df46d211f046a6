using System;
using Assets.Studio2.Scripts.Views.SceneView;
using StudioRuntimes;
using UnityEngine.UI;

namespace Studio2.Scripts.Utilities
{
    public static class SceneTransformHelper
    {
        /// <summary>
        /// Attempts to add a UI transform called IStudioHandle - via the scene item's IHasTransformHandles -
        /// Return true if the uiItem implements IHasTransformHandles, even if the handles could not be set.
        /// Not expected to throw except if there is a major issue with the entity or scene
        /// </summary>
        /// <remarks>For the item to be updated in the UI, the scene must be rebuilt</remarks>
        public static bool TrySetTransformHandles(this ISceneOutlinerItem uiItem, IStudioScene scene)
        {
            if (uiItem is not IHasTransformHandles uiItemWithHandles) return false;
            if (!ScenePresenter.instance.TryGetEntityFromSceneItem(uiItemWithHandles, out var entity))
            {
                throw new NullReferenceException($"Could not get entity for {uiItemWithHandles.Name} ({(uiItemWithHandles.ItemType)})");
            }
            uiItemWithHandles.Transform.SetHandle(EntityTypes.Enums.TransformType.Position, new UIEntityTransform(EntityTypes.Enums.TransformType.Position, entity, scene));
            uiItemWithHandles.Transform.SetHandle(EntityTypes.Enums.TransformType.Rotation, new UIEntityTransform(EntityTypes.Enums.TransformType.Rotation, entity, scene));
            uiItemWithHandles.Transform.SetHandle(EntityTypes.Enums.TransformType.Scale, new UIEntityTransform(EntityTypes.Enums.TransformType.Scale, entity, scene));
            return true;
        }

        public static bool TryUpdateTransformHandles(this ISceneOutlinerItem uiItem)
        {
            if (uiItem is not IHasTransformHandles uiItemWithHandles) return false;
            uiItemWithHandles.Transform.OnTransformValuesUpdated();
            return true;
        }

        public static bool TryClearTransformHandles(this ISceneOutlinerItem uiItem)
        {
            if (uiItem is not IHasTransformHandles uiItemWithHandles) return false;
            uiItemWithHandles.Transform.ClearAll();
            return true;
        }
    }
}
