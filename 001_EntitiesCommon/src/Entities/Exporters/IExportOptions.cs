using System;

namespace Entities.Exporters
{
    /// <summary>What one export writes: the clips it exports.</summary>
    public interface IExportOptions
    {
        Guid[] ClipGuidsToExport { get; }
    }
}
