/*
 * Humanoid bones listed as trunk and head, then the left and right arms, then the left and right
 * legs, each chain from root to tip.
 */
namespace EntityTypes.Animation
{
    /// <summary>The bones of a humanoid skeleton that retargeting maps.</summary>
    public enum HumanBodyBone
    {
        /// <summary>
        /// Members take implicit values 0 to 21, so inserting a member shifts every value after it.
        /// </summary>
        Hips,
        Spine,
        Chest,
        UpperChest,
        Neck,
        Head,
        LeftShoulder,
        LeftUpperArm,
        LeftLowerArm,
        LeftHand,
        RightShoulder,
        RightUpperArm,
        RightLowerArm,
        RightHand,
        LeftUpperLeg,
        LeftLowerLeg,
        LeftFoot,
        LeftToes,
        RightUpperLeg,
        RightLowerLeg,
        RightFoot,
        RightToes
    }
}
