namespace EntityTypes.Animation
{
    /// <summary>The pose an actor holds while calibrating.</summary>
    public enum BalancedNewtonPose
    {
        Standing,
        TPose
    }
}
