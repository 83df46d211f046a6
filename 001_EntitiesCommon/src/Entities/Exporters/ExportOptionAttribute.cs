using System;

namespace Entities.Exporters
{
    /// <summary>How an export option value shows in the panel: its name, tooltip and whether a paid plan unlocks it.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ExportOptionAttribute : Attribute
    {
        public ExportOptionAttribute(string name, bool isAdvanced = false, string tooltip = null)
        {
            Name = name;
            IsAdvanced = isAdvanced;
            Tooltip = tooltip;
        }

        public string Name { get; }
        public bool IsAdvanced { get; }
        public string Tooltip { get; }
    }
}
