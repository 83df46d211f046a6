/*
 * Finds the character an actor drives through the link held in the actor's
 * RetargetedSkinSourceComponent.
 */
using Entities.Components.Animation;

namespace Entities.Helper
{
    public static class RetargetingHelper
    {
        public static bool IsRetargetedToCharacter(this Entity actor, out Entity character) =>
            IsRetargetedToCharacter(actor, out character, out _);

        /// <summary>Whether an actor drives a character, which one, and the component holding the link.</summary>
        public static bool IsRetargetedToCharacter(Entity actor, out Entity character, out RetargetedSkinSourceComponent source)
        {
            source = actor?.GetComponent<RetargetedSkinSourceComponent>();
            character = source?.target.IsValid == true ? source.target.component.entity : null;
            // A component whose target is not valid counts as no link, so source is cleared and
            // both out values are null together.
            if (character == null)
                source = null;
            return character != null;
        }
    }
}
