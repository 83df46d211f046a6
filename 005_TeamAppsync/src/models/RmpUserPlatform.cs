/*
 * Lists the platforms a user can be recorded under: MacOS, Windows or STUDIO.
 */
namespace GarmeDor.models
{
    public enum RmpUserPlatform
    {
        MacOS,
        Windows,
        STUDIO
    }
}
