// Stand-in for GraphQL.Client's string helpers (NuGet GraphQL.Client.Abstractions,
// namespace GraphQL.Client.Abstractions.Utilities).
namespace GraphQL.Client.Abstractions.Utilities
{
    public static class StringExtensions
    {
        /// <summary>The text with its first character in upper case.</summary>
        public static string ToUpperFirst(this string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            return char.ToUpperInvariant(input[0]) + input.Substring(1);
        }
    }
}
