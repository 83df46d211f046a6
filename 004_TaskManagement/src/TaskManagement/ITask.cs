/*
 * Defines a unit of work that reports progress and honours cancellation.
 */
using System;
using System.Threading;

namespace TaskManagement {
    public interface ITask {
        void ExecuteTask(IProgress<float> progressor, CancellationToken cancellationToken);
    }
}
