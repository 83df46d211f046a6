// The first-commit files import this namespace; none of the types they use from it is missing elsewhere, so it is
// declared empty for their using directives.
namespace StudioRuntimes.MotionLibrary.LocalFilesystem
{
}
