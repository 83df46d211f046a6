namespace Entities.Animation.Constraints
{
    /// <summary>Hand solver settings of a hand layer recorded from Smartgloves.</summary>
    public class SmartglovesConstraint : BaseConstraint
    {
    }
}
