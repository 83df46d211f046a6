namespace Entities.Animation.Constraints
{
    /// <summary>Toe bend filter of a body layer: bends the toes when the heel lifts.</summary>
    public class ToeBendConstraint : BaseConstraint
    {
    }
}
