// Stand-in for the Standalone File Browser plugin (the operating system's native file and folder dialogs). Headless:
// a dialog answers with the next choice queued through UserChoices, as the user would pick it; none queued means cancel.
using System.Collections.Concurrent;

namespace SFB
{
    public static class StandaloneFileBrowser
    {
        /// <summary>What the user picks in the next dialogs, in order.</summary>
        public static readonly ConcurrentQueue<string[]> UserChoices = new ConcurrentQueue<string[]>();

        public static string[] OpenFolderPanel(string title, string directory, bool multiselect)
        {
            return UserChoices.TryDequeue(out var choice) ? choice : new string[0];
        }
    }
}
