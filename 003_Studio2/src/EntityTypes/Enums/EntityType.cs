using System.ComponentModel;

namespace EntityTypes.Enums
{
    /// <summary>What an entity of the world is, judged from its components.</summary>
    public enum EntityType
    {
        [Description("Not defined")]
        NotDefined,
        [Description("Actor")]
        Actor,
        [Description("Character")]
        Character,
        [Description("Clip")]
        Clip,
        [Description("Coil Pro")]
        Coil,
        [Description("Device")]
        Device,
        [Description("Prop")]
        Prop,
        [Description("Entity")]
        GenericEntity
    }
}
