using System.ComponentModel;

namespace Studio2.Scripts.Views.DashboardView.UI
{
    /// <summary>
    /// What a list of dashboard or library items is sorted by; the description is the name shown to the user.
    /// </summary>
    public enum SortingTypes
    {
        [Description("Last modified")]
        ByLastModifiedDate,

        [Description("Date created")]
        ByCreatedDate,

        [Description("Name")]
        ByName,

        [Description("Price")]
        ByPrice,
    }
}
