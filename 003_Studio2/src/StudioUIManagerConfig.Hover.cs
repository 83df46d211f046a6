using Entities;

public partial class StudioUIManagerConfig
{
    /// <summary>The actor under the mouse in the 3D view (null when none).</summary>
    public readonly EventVariable<Entity> hoveredActor = new EventVariable<Entity>();
    /// <summary>The character under the mouse in the 3D view (null when none).</summary>
    public readonly EventVariable<Entity> hoveredCharacter = new EventVariable<Entity>();

    public void HoverActor(Entity actor)
    {
        hoveredActor.Value = actor;
    }

    public void HoverCharacter(Entity character)
    {
        hoveredCharacter.Value = character;
    }
}
