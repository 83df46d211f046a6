/*
 * Selectable list row for a clip, labelled with its name; it can also take the clip out of the
 * export selection.
 */
using Studio2.Scripts.Models;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS
{
    public class ExportClipEntry : SelectedListDataViewEntryWithProperty<UIClip>
    {
        public void RefreshUiValues()
        {
            RaiseOnValueChanged();
        }

        protected override string ViewName => value.Name;

        public override string displayName => value.Name;

        public bool IsSelected => isSelected;

        public void RemoveClipFromExports()
        {
            // Only clears the clip's export flag; this entry's isSelected is not changed here.
            value.SetIsSelectedForExport(false);
        }
    }
}
