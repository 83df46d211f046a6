using System.IO;
using System.Linq;

namespace Entities.Extensions
{
    public static class StringExtensions
    {
        // Characters no file name may hold on any of the systems the program runs on.
        private static readonly char[] s_invalidFileNameChars =
            Path.GetInvalidFileNameChars().Union(new[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' }).ToArray();

        public static string RemoveInvalidCharsFromFileName(this string fileName)
        {
            return new string(fileName.Where(c => !s_invalidFileNameChars.Contains(c) && !char.IsControl(c)).ToArray());
        }
    }
}
