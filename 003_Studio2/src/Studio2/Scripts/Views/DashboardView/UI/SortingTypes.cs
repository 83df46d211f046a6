using System.ComponentModel;

namespace Studio2.Scripts.Views.DashboardView.UI
{
    /// <summary>What dashboard and library lists can be sorted by; the description is the sorting dropdown's text.</summary>
    public enum SortingTypes
    {
        [Description("Last modified")] ByLastModifiedDate,
        [Description("Date created")] ByCreatedDate,
        [Description("Name")] ByName,
        [Description("Price")] ByPrice
    }
}
