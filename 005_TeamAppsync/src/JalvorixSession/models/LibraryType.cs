/*
 * Picks the index searched: the whole motion library or the team's own.
 */
namespace JalvorixSession.models
{
    public enum LibraryType
    {
        MotionLibrary,
        TeamLibrary
    }
}
