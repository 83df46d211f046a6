using System;
using System.Collections.Generic;
using System.Numerics;
using Entities;
using Entities.Abstractions.Generics;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Extensions;
using Entities.Helper.Enums;
using Studio2.Scripts.Models.Sources.ContextMenu;
using StudioRuntimes;

namespace Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders
{
    /// <summary>
    /// Builds the right-click menu of one scene outliner item; holds the options several kinds of item share.
    /// </summary>
    public abstract class ContextMenuBuilderBase
    {
        protected IStudioScene ActiveScene { get; }

        protected ContextMenuBuilderBase(IStudioScene activeScene)
        {
            ActiveScene = activeScene;
        }

        public abstract List<IContextMenuItem> GetContextMenuItems();

        /// <summary>Back to where its parent is (position zero relative to its parent).</summary>
        protected void ResetPositionToLocalOrigin(Entity entity)
        {
            entity.transform.SetLocalPosition(Vector3.Zero);
        }

        /// <summary>Back to the origin of the world, wherever its parent is.</summary>
        protected void ResetPositionToWorldOrigin(Entity entity)
        {
            entity.transform.SetWorldPosition(Vector3.Zero);
        }

        /// <summary>
        /// The visibility states of an actor (and, when it is retargeted, of its character): each state is an option, the current one checked;
        /// humanoids also get their mesh/skeleton options.
        /// </summary>
        protected EventList<IContextMenuItem> GetVisibilityOptionsForActorCharacter(AnimatableComponent character, AnimatableComponent actor)
        {
            var result = new EventList<IContextMenuItem>();
            AddVisibilityOptions(result, actor, character != null ? "Actor: " : "");
            if (character != null)
            {
                result.Add(new ContextMenuDivider(""));
                AddVisibilityOptions(result, character, "Character: ");
            }
            return result;
        }

        private static void AddVisibilityOptions(EventList<IContextMenuItem> result, AnimatableComponent animatable, string prefix)
        {
            foreach (EntityVisibilityState state in Enum.GetValues(typeof(EntityVisibilityState)))
            {
                result.Add(new ContextMenuItem(prefix + state.GetDescription(),
                    () => ScenePresenter.instance.SetEntityVisibilityState(animatable, state),
                    animatable.entityVisibilityState != state, isCheckable_: true, isChecked_: animatable.entityVisibilityState == state));
            }

            if (!animatable.entity.TryGetComponent<HumanoidComponent>(out _))
                return;

            foreach (MeshVisibilityState state in Enum.GetValues(typeof(MeshVisibilityState)))
            {
                result.Add(new ContextMenuItem(prefix + state.GetDescription(),
                    () => ScenePresenter.instance.ChangeMeshVisibilityState(animatable, state),
                    animatable.HumanoidMeshVisibilityState != state, isCheckable_: true, isChecked_: animatable.HumanoidMeshVisibilityState == state));
            }
        }

        protected static ContextMenuItem GetRenameItem(ISceneOutlinerItem item) =>
            new ContextMenuItem("Rename", item.RaiseOnStartRenameRequested, true, iconName_: "rename");
    }
}
