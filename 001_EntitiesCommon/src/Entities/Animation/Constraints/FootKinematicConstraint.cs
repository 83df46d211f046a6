namespace Entities.Animation.Constraints
{
    /// <summary>Foot kinematic filter of a body layer: holds the feet with IK on the layer's "Left Foot"/"Right Foot" curves while they are locked.</summary>
    public class FootKinematicConstraint : BaseConstraint
    {
    }
}
