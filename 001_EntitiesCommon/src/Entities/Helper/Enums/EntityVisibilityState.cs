/*
 * Names three display states for an entity: Visible, Ghost and Hidden.
 */
namespace Entities.Helper.Enums
{
    public enum EntityVisibilityState
    {
        Visible,
        Ghost,
        Hidden
    }
}
