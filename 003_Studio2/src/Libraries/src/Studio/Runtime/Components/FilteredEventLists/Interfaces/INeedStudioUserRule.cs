/*
 * A rule that is passed a StudioUser through its UpdateUser method.
 */
using JalvorixSession.models;

namespace Studio2.Scripts.FilteredEventLists
{
    public interface INeedStudioUserRule
    {
        void UpdateUser(StudioUser user);
    }
}
