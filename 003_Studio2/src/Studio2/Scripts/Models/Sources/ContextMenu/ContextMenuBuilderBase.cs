using System;
using System.Collections.Generic;
using Entities.Abstractions.Generics;
using Entities.Components.Animation;
using Entities.Helper;
using Entities.Helper.Enums;
using StudioRuntimes;

namespace Studio2.Scripts.Models.Sources.ContextMenu
{
    /// <summary>
    /// Builds the context menu of a scene element of the active scene.
    /// </summary>
    public abstract class ContextMenuBuilderBase
    {
        protected IStudioScene ActiveScene { get; }

        protected ContextMenuBuilderBase(IStudioScene activeScene)
        {
            ActiveScene = activeScene;
        }

        public abstract List<IContextMenuItem> GetContextMenuItems();

        /// <summary>
        /// The visibility entries of an actor: its visibility states and, when it drives a character, the
        /// character's visibility and mesh display. The current state of each is checked.
        /// </summary>
        protected EventList<IContextMenuItem> GetVisibilityOptionsForActorCharacter(AnimatableComponent character, AnimatableComponent actor)
        {
            var options = new EventList<IContextMenuItem>();
            AddVisibilityStates(options, actor, character != null ? "Actor" : null);
            if (character == null)
            {
                return options;
            }
            options.Add(new ContextMenuDivider(""));
            AddVisibilityStates(options, character, "Character");
            options.Add(new ContextMenuDivider(""));
            foreach (MeshVisibilityState state in Enum.GetValues(typeof(MeshVisibilityState)))
            {
                options.Add(new ContextMenuItem(StringUtils.ConvertEnumNameToDisplayName(state.ToString()),
                    () => ActiveScene.ChangeHumanoidMeshVisibilityState(character, state),
                    true, null, null, true, true, character.HumanoidMeshVisibilityState == state));
            }
            return options;
        }

        private void AddVisibilityStates(EventList<IContextMenuItem> options, AnimatableComponent animatable, string prefix)
        {
            foreach (EntityVisibilityState state in Enum.GetValues(typeof(EntityVisibilityState)))
            {
                var name = StringUtils.ConvertEnumNameToDisplayName(state.ToString());
                options.Add(new ContextMenuItem(prefix == null ? name : prefix + " " + name.ToLowerInvariant(),
                    () => ActiveScene.ChangeEntityVisibilityState(animatable, state),
                    true, null, null, true, true, animatable.entityVisibilityState == state));
            }
        }
    }
}
