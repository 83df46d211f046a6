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
        /// <summary>A live input (a device's live action); the action details read its action.</summary>
        [Description("Live input")]
        ANIMATION_ACTION,
        [Description("Coil Pro")]
        CoilPro,
        [Description("Entity")]
        GenericEntity,
        /// <summary>The outliner's name for <see cref="ANIMATION_ACTION"/>.</summary>
        [Description("Live input")]
        LiveInput = ANIMATION_ACTION
    }
}
