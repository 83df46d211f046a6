using System.IO;

namespace Entities.Abstractions.Helper.IO
{
    public static class IOHelper
    {
        public static bool FileExists(string path) => File.Exists(path);

        public static bool DirectoryExists(string path) => Directory.Exists(path);

        /// <summary>
        /// The file's text, or null when there is no such file (the build writes some files only in release builds).
        /// </summary>
        public static string ReadAllText(string path) => File.Exists(path) ? File.ReadAllText(path) : null;

        /// <summary>
        /// Deletes the file if it is there.
        /// </summary>
        public static void DeleteFile(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public static bool PathContainsInvalidCharacters(string path)
        {
            return path.IndexOfAny(Path.GetInvalidPathChars()) >= 0;
        }
    }
}
