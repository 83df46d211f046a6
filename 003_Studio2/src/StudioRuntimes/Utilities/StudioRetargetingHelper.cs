/*
 * Links actor entities to character entities through the scene's retarget setter, and builds one
 * menu option per humanoid character for an actor. Before retargeting, a character must carry an
 * AnimatableComponent and must not be driven by a different actor. The driving actor of a
 * character is found by scanning the scene's root entities for one whose retarget target is that
 * character. Detaching uses the same setter with a null target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Helper;

namespace StudioRuntimes.Utilities
{
    /// <summary>Retargeting of actors to characters in a scene (undoable).</summary>
    public static class StudioRetargetingHelper
    {
        /// <summary>
        /// One menu entry: the character's name, the call that retargets the actor to it, and
        /// whether it was free when the list was built.
        /// </summary>
        public class RetargetingOptions
        {
            public RetargetingOptions(string targetName, Action retargetingAction, bool isAvailable)
            {
                TargetName = targetName;
                RetargetingAction = retargetingAction;
                IsAvailable = isAvailable;
            }

            public string TargetName { get; }
            public Action RetargetingAction { get; }
            public bool IsAvailable { get; }
        }

        public static void RetargetActorToCharacter(IStudioScene scene, Entity actor, Entity character)
        {
            // A null character falls through the null-conditional to the throw, as does any entity
            // without an AnimatableComponent.
            var animatable = character?.GetComponent<AnimatableComponent>()
                             ?? throw new ArgumentException("Only a character can be a retargeting target", nameof(character));
            // Only a different actor blocks the change; if this actor already drives the
            // character, the call goes through and sets the same target again.
            if (GetDrivingActor(scene, character) is Entity other && other != actor)
                throw new InvalidOperationException($"{character.name} is already driven by {other.name}");

            scene.SetActorRetargetTarget(actor.GetComponent<NewtonComponent>(), animatable);
        }

        /// <summary>
        /// A null target detaches the actor from whatever character it drove.
        /// </summary>
        public static void DetachActorFromCharacter(IStudioScene scene, Entity actor) =>
            scene.SetActorRetargetTarget(actor.GetComponent<NewtonComponent>(), null);

        /// <summary>One option per character of the scene; a character another actor drives is not available.</summary>
        public static List<RetargetingOptions> GetRetargetingActionsForActor(IStudioScene scene, Entity actor)
        {
            // Only the out value is used: the character this actor drives now, if any, is left out
            // of the options below.
            actor.IsRetargetedToCharacter(out var current);
            // Only root entities with a HumanoidComponent become options. Availability is a
            // snapshot taken here; if another actor takes the character before the click,
            // RetargetActorToCharacter throws InvalidOperationException.
            return scene.world.RootEntities
                .Where(e => e.TryGetComponent<HumanoidComponent>(out _) && e != current)
                .Select(character => new RetargetingOptions(
                    character.name,
                    () => RetargetActorToCharacter(scene, actor, character),
                    GetDrivingActor(scene, character) == null))
                .ToList();
        }

        /// <summary>
        /// Returns the first root entity retargeted to this character, or null if none is. It
        /// rescans every root on each call, so building the option list costs roughly characters
        /// times roots.
        /// </summary>
        private static Entity GetDrivingActor(IStudioScene scene, Entity character) =>
            scene.world.RootEntities.FirstOrDefault(e => e.IsRetargetedToCharacter(out var target) && target == character);
    }
}
