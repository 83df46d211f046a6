using System.ComponentModel;

namespace EntityTypes.Enums
{
    /// <summary>The kinds of item the scene outliner shows.</summary>
    public enum SceneElementType
    {
        [Description("Not defined")]
        NotDefined,
        [Description("Actor")]
        Actor,
        [Description("Character")]
        Character,
        [Description("Clip")]
        Clip,
        [Description("Folder")]
        Folder,
        [Description("Live input")]
        LiveInput,
        [Description("Coil Pro")]
        CoilPro,
        [Description("Entity")]
        GenericEntity,
        [Description("Action")]
        ANIMATION_ACTION
    }
}
