/*
 * Builds a new actor entity: a root with Newton, animatable and actor-profile components, and
 * under it a hierarchy of bone entities laid out from a static table of bone name, parent name and
 * local offset. The table is read in order, so each bone's parent has to be created before the
 * bone itself, and it is found by name.
 */
using System.Numerics;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Helper;

namespace Entities.Pipeline
{
    /// <summary>Builds the entities the studio adds to a scene.</summary>
    public static class EntityFactory
    {
        /// <summary>
        /// Each offset is local to the bone's parent, and a null parent attaches the bone to the
        /// actor root; right-side rows negate the x of their left-side twins. Summing the y offsets
        /// from Hips through Spine, Chest and Neck to Head gives 0.93+0.1+0.2+0.23+0.1 = 1.56.
        /// </summary>
        private static readonly (string bone, string parent, Vector3 offset)[] s_newtonSkeleton =
        {
            ("Hips", null, new Vector3(0f, 0.93f, 0f)),
            ("Spine", "Hips", new Vector3(0f, 0.1f, 0f)),
            ("Chest", "Spine", new Vector3(0f, 0.2f, 0f)),
            ("Neck", "Chest", new Vector3(0f, 0.23f, 0f)),
            ("Head", "Neck", new Vector3(0f, 0.1f, 0f)),
            ("LeftShoulder", "Chest", new Vector3(0.05f, 0.18f, 0f)),
            ("LeftUpperArm", "LeftShoulder", new Vector3(0.13f, 0f, 0f)),
            ("LeftLowerArm", "LeftUpperArm", new Vector3(0.28f, 0f, 0f)),
            ("LeftHand", "LeftLowerArm", new Vector3(0.26f, 0f, 0f)),
            ("LeftThumb", "LeftHand", new Vector3(0.03f, 0f, 0.04f)),
            ("LeftIndex", "LeftHand", new Vector3(0.09f, 0f, 0.03f)),
            ("LeftMiddle", "LeftHand", new Vector3(0.1f, 0f, 0.01f)),
            ("LeftRing", "LeftHand", new Vector3(0.09f, 0f, -0.01f)),
            ("LeftPinky", "LeftHand", new Vector3(0.08f, 0f, -0.03f)),
            ("RightShoulder", "Chest", new Vector3(-0.05f, 0.18f, 0f)),
            ("RightUpperArm", "RightShoulder", new Vector3(-0.13f, 0f, 0f)),
            ("RightLowerArm", "RightUpperArm", new Vector3(-0.28f, 0f, 0f)),
            ("RightHand", "RightLowerArm", new Vector3(-0.26f, 0f, 0f)),
            ("RightThumb", "RightHand", new Vector3(-0.03f, 0f, 0.04f)),
            ("RightIndex", "RightHand", new Vector3(-0.09f, 0f, 0.03f)),
            ("RightMiddle", "RightHand", new Vector3(-0.1f, 0f, 0.01f)),
            ("RightRing", "RightHand", new Vector3(-0.09f, 0f, -0.01f)),
            ("RightPinky", "RightHand", new Vector3(-0.08f, 0f, -0.03f)),
            ("LeftUpperLeg", "Hips", new Vector3(0.09f, -0.05f, 0f)),
            ("LeftLowerLeg", "LeftUpperLeg", new Vector3(0f, -0.4f, 0f)),
            ("LeftFoot", "LeftLowerLeg", new Vector3(0f, -0.42f, 0f)),
            ("RightUpperLeg", "Hips", new Vector3(-0.09f, -0.05f, 0f)),
            ("RightLowerLeg", "RightUpperLeg", new Vector3(0f, -0.4f, 0f)),
            ("RightFoot", "RightLowerLeg", new Vector3(0f, -0.42f, 0f))
        };

        /// <summary>A new actor: a Newton skeleton of the default height with a default profile, not yet in a world.</summary>
        public static Entity CreateEntityWithActorProfile()
        {
            var actor = new Entity("Actor");
            actor.AddComponent(new NewtonComponent());
            actor.AddComponent(new AnimatableComponent());
            actor.AddComponent(new ActorProfileComponent());

            // Maps bone names to the entities created so far; a row whose parent is not yet in the
            // map would throw KeyNotFoundException, so parents must come first in the table.
            var bones = new System.Collections.Generic.Dictionary<string, Entity>();
            foreach (var (bone, parent, offset) in s_newtonSkeleton)
            {
                var boneEntity = new Entity(bone);
                boneEntity.transform.localPosition = offset;
                (parent == null ? actor : bones[parent]).AddChild(boneEntity);
                // A repeated bone name would overwrite the entry, so later children would attach
                // to the newest bone of that name.
                bones[bone] = boneEntity;
            }

            // The actor belongs to no world until it is passed to World.AddEntity.
            return actor;
        }
    }
}
