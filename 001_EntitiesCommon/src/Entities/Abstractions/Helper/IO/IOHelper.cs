using System.IO;

namespace Entities.Abstractions.Helper.IO
{
    public static class IOHelper
    {
        public static bool FileExists(string path) => File.Exists(path);

        public static bool DirectoryExists(string path) => Directory.Exists(path);

        public static string ReadAllText(string path) => File.ReadAllText(path);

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
