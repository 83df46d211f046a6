namespace Entities.Abstractions.Helper
{
    public static partial class Logger
    {
        /// <summary>
        /// Writes an informational message to the program's log.
        /// </summary>
        public static void Log(string message)
        {
            s_root.Information("{Message}", message);
        }
    }
}
