namespace Entities.Persistence
{
    /// <summary>
    /// Plain message logging into the program's log.
    /// </summary>
    public static class Logger
    {
        public static void Log(string message)
        {
            Entities.Abstractions.Helper.Logger.GetLogger().Information(message);
        }
    }
}
