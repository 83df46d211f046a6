namespace Entities.Animation.Constraints
{
    /// <summary>Suit solver settings of a body layer recorded from a Smartsuit Pro.</summary>
    public class SmartsuitProConstraint : BaseConstraint
    {
    }
}
