/*
 * Maps each scene element type to the outliner section that shows it. Clips and folders share the
 * clips section, and any type without a section throws.
 */
using EntityTypes.Enums;

namespace Studio2.Scripts.Utilities
{
    /// <summary>
    /// The collapsible outliner section (its folded state kept in the prefs) that shows each kind of scene element.
    /// </summary>
    public static class SceneElementTypeExtensions
    {
        /// <summary>
        /// Each new SceneElementType member must be added to this switch, or calls for it throw
        /// ArgumentOutOfRangeException with the value. For example, SceneElementType.Folder yields
        /// OUTLINER_CLIPS, the same section as Clip.
        /// </summary>
        public static CollapsibleSections GetCollapsibleSection(this SceneElementType type)
        {
            return type switch
            {
                SceneElementType.Actor => CollapsibleSections.OUTLINER_ENTITIES,
                SceneElementType.Character => CollapsibleSections.OUTLINER_CHARACTERS,
                SceneElementType.Clip or SceneElementType.Folder => CollapsibleSections.OUTLINER_CLIPS,
                SceneElementType.LiveInput => CollapsibleSections.OUTLINER_LIVE_INPUTS,
                SceneElementType.CoilPro => CollapsibleSections.OUTLINER_GLOBAL_POS,
                SceneElementType.GenericEntity => CollapsibleSections.OUTLINER_GENERIC_ENTITIES,
                _ => throw new System.ArgumentOutOfRangeException(nameof(type), type, "No outliner section shows this kind of element")
            };
        }
    }
}
