using System;
using System.Threading.Tasks;
using Serilog;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Entities.Helper
{
    public static class TaskHelper
    {
        private static readonly ILogger s_logger = Logger.GetLogger();

        /// <summary>
        /// Lets a task run on without awaiting it; its failure is logged instead of being lost.
        /// </summary>
        public static async void FireAndForgetExecute(Task task)
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                s_logger.Error(e, "Fire-and-forget task failed");
            }
        }
    }
}
