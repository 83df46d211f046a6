/*
 * Static tables for humanoid characters: six body parts that group the 22 mapped bones, the bones
 * a mapping must have, and two naming conventions keyed by bone. GetBodyPart finds a bone's part
 * by scanning the parts in order. The second naming convention is built from the first when the
 * type initializes, so both conventions cover the same bones.
 */
using System.Collections.Generic;
using System.Linq;
using EntityTypes.Animation;

namespace Entities.Character.Humanoid
{
    /// <summary>The humanoid body parts and the bones each is made of; the naming conventions auto-mapping knows.</summary>
    public static class HumanoidCharacterMapping
    {
        /// <summary>
        /// A labelled group of bones; nodes keeps the bones in the order they were passed.
        /// </summary>
        public class BodyPart
        {
            public BodyPart(string name, params HumanBodyBone[] nodes)
            {
                this.name = name;
                this.nodes = nodes;
            }

            public string name { get; }
            public HumanBodyBone[] nodes { get; }
        }

        /// <summary>
        /// Together the parts list exactly the 22 bones of the name table below, each one once.
        /// GetBodyPart therefore finds a part for any bone that either convention names, including
        /// all 15 required bones.
        /// </summary>
        public static readonly BodyPart[] BodyParts =
        {
            new BodyPart("Body", HumanBodyBone.Hips, HumanBodyBone.Spine, HumanBodyBone.Chest, HumanBodyBone.UpperChest),
            new BodyPart("Head", HumanBodyBone.Neck, HumanBodyBone.Head),
            new BodyPart("Left arm", HumanBodyBone.LeftShoulder, HumanBodyBone.LeftUpperArm, HumanBodyBone.LeftLowerArm, HumanBodyBone.LeftHand),
            new BodyPart("Right arm", HumanBodyBone.RightShoulder, HumanBodyBone.RightUpperArm, HumanBodyBone.RightLowerArm, HumanBodyBone.RightHand),
            new BodyPart("Left leg", HumanBodyBone.LeftUpperLeg, HumanBodyBone.LeftLowerLeg, HumanBodyBone.LeftFoot, HumanBodyBone.LeftToes),
            new BodyPart("Right leg", HumanBodyBone.RightUpperLeg, HumanBodyBone.RightLowerLeg, HumanBodyBone.RightFoot, HumanBodyBone.RightToes)
        };

        /// <summary>Bones a mapping needs before a character can be driven.</summary>
        public static readonly HumanBodyBone[] RequiredBones =
        {
            HumanBodyBone.Hips, HumanBodyBone.Spine, HumanBodyBone.Head,
            HumanBodyBone.LeftUpperArm, HumanBodyBone.LeftLowerArm, HumanBodyBone.LeftHand,
            HumanBodyBone.RightUpperArm, HumanBodyBone.RightLowerArm, HumanBodyBone.RightHand,
            HumanBodyBone.LeftUpperLeg, HumanBodyBone.LeftLowerLeg, HumanBodyBone.LeftFoot,
            HumanBodyBone.RightUpperLeg, HumanBodyBone.RightLowerLeg, HumanBodyBone.RightFoot
        };

        /// <summary>
        /// Source for both conventions: MotionLibraryConvention reuses these keys and lowers the
        /// first letter of the enum name, so LeftUpperArm becomes leftUpperArm. A bone missing here
        /// is missing from both conventions.
        /// </summary>
        private static readonly Dictionary<HumanBodyBone, string> s_humanIK = new Dictionary<HumanBodyBone, string>
        {
            [HumanBodyBone.Hips] = "Hips", [HumanBodyBone.Spine] = "Spine", [HumanBodyBone.Chest] = "Spine1",
            [HumanBodyBone.UpperChest] = "Spine2", [HumanBodyBone.Neck] = "Neck", [HumanBodyBone.Head] = "Head",
            [HumanBodyBone.LeftShoulder] = "LeftShoulder", [HumanBodyBone.LeftUpperArm] = "LeftArm",
            [HumanBodyBone.LeftLowerArm] = "LeftForeArm", [HumanBodyBone.LeftHand] = "LeftHand",
            [HumanBodyBone.RightShoulder] = "RightShoulder", [HumanBodyBone.RightUpperArm] = "RightArm",
            [HumanBodyBone.RightLowerArm] = "RightForeArm", [HumanBodyBone.RightHand] = "RightHand",
            [HumanBodyBone.LeftUpperLeg] = "LeftUpLeg", [HumanBodyBone.LeftLowerLeg] = "LeftLeg",
            [HumanBodyBone.LeftFoot] = "LeftFoot", [HumanBodyBone.LeftToes] = "LeftToeBase",
            [HumanBodyBone.RightUpperLeg] = "RightUpLeg", [HumanBodyBone.RightLowerLeg] = "RightLeg",
            [HumanBodyBone.RightFoot] = "RightFoot", [HumanBodyBone.RightToes] = "RightToeBase"
        };

        /// <summary>
        /// Scans the parts in order. A bone that belongs to no part makes First throw
        /// InvalidOperationException instead of returning null.
        /// </summary>
        public static BodyPart GetBodyPart(HumanBodyBone bone) => BodyParts.First(p => p.nodes.Contains(bone));

        /// <summary>Autodesk HumanIK bone names (Hips, Spine1, LeftForeArm, LeftUpLeg…).</summary>
        public static IReadOnlyDictionary<HumanBodyBone, string> HumanIKConvention => s_humanIK;

        /// <summary>Motion Library bone names: the humanoid bone names in camel case (hips, leftUpperArm…).</summary>
        public static IReadOnlyDictionary<HumanBodyBone, string> MotionLibraryConvention { get; } =
            s_humanIK.Keys.ToDictionary(b => b, b => char.ToLowerInvariant(b.ToString()[0]) + b.ToString().Substring(1));
    }
}
