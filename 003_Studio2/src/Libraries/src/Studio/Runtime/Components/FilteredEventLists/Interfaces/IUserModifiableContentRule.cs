/*
 * A rule taking a flag, via SetOnlyUserModifiable, for limiting itself to user-modifiable content.
 */
namespace Studio2.Scripts.FilteredEventLists
{
    public interface IUserModifiableContentRule
    {
        void SetOnlyUserModifiable(bool onlyUserModifiable);
    }
}
