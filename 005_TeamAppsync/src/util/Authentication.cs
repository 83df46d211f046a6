using System.Linq;

namespace GarmeDor.util
{
    public static class Authentication
    {
        /// <summary>
        /// Reads a key kept shifted in the binary: every character moved by <paramref name="shift"/>.
        /// </summary>
        public static string Trans(string value, int shift)
        {
            return new string(value.Select(c => (char)(c + shift)).ToArray());
        }
    }
}
