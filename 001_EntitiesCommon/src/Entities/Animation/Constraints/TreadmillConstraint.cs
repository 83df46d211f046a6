namespace Entities.Animation.Constraints
{
    /// <summary>Treadmill filter of a body layer: keeps the actor walking in place.</summary>
    public class TreadmillConstraint : BaseConstraint
    {
    }
}
