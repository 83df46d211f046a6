/*
 * Reads an entity's visibility state and steps a toggle through it. Ghost counts as visible.
 * GetNextState sends any value other than Visible or Ghost back to Visible, so Hidden goes to
 * Visible.
 */
using Entities.Helper.Enums;

namespace Entities.Extensions
{
    public static class EntityVisibilityStateExtensions
    {
        public static bool IsHidden(this EntityVisibilityState state) => state == EntityVisibilityState.Hidden;

        /// <summary>
        /// Always the opposite of IsHidden.
        /// </summary>
        public static bool IsVisible(this EntityVisibilityState state) => state != EntityVisibilityState.Hidden;

        /// <summary>The state a visibility toggle goes to next: visible, ghost, hidden, then visible again.</summary>
        public static EntityVisibilityState GetNextState(this EntityVisibilityState state) => state switch
        {
            EntityVisibilityState.Visible => EntityVisibilityState.Ghost,
            EntityVisibilityState.Ghost => EntityVisibilityState.Hidden,
            _ => EntityVisibilityState.Visible
        };
    }
}
