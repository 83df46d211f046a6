namespace Entities.Animation.Constraints
{
    /// <summary>The locomotion filter of clips made before <see cref="LocomotionConstraint"/>: it locks the feet found by the layer's "Left Foot"/"Right Foot" curves.</summary>
    public class LocomotionLegacyConstraint : BaseConstraint
    {
    }
}
