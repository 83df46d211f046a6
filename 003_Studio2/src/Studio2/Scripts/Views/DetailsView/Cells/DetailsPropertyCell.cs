using Entities.ExposedDetails;
using Jalvorix.Smartsuit.Studio;
using StudioRuntimes;

namespace Studio2.Scripts.Views.DetailsView.Cells
{
    /// <summary>
    /// One exposed property of a component in the details panel: its name and value, editable unless read-only.
    /// </summary>
    public class DetailsPropertyCell : DataViewEntry<BaseExposedDetail>
    {
        protected override string ViewName => value.FriendlyName;

        public string Name => value.FriendlyName;
        public bool IsReadOnly => value.IsReadOnly;
        public object DisplayedValue { get; private set; }
        public IStudioScene ActiveScene { get; private set; }

        protected override void OnEntryStart()
        {
            RefreshValue();
        }

        public void SetActiveScene(IStudioScene activeScene)
        {
            ActiveScene = activeScene;
        }

        public void RefreshValue()
        {
            DisplayedValue = value.GetValue();
        }

        /// <summary>The user edits the value (ignored while no scene is open or the property is read-only).</summary>
        public void EditValue(object newValue)
        {
            if (IsReadOnly || ActiveScene == null)
                return;
            value.SetValue(newValue);
            RefreshValue();
        }
    }
}
