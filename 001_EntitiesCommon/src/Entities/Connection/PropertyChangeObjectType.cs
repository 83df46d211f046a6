namespace Entities.Connection
{
    /// <summary>What a synced property change applies to.</summary>
    public enum PropertyChangeObjectType
    {
        Entity,
        Component,
        Action,
        Clip
    }
}
