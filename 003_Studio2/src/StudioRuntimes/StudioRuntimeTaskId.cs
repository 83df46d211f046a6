/*
 * Names the kinds of long-running work a progress task can report.
 */
namespace StudioRuntimes
{
    public enum StudioRuntimeTaskId
    {
        PROCESSING
    }
}
