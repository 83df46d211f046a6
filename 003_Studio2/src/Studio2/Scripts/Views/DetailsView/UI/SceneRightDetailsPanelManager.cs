using Studio2.Scripts.DetailsView.UI;
using Studio2.Scripts.Models;

namespace Studio2.Scripts.Views.DetailsView.UI
{
    /// <summary>
    /// The right details panel's list of the selected entity's components, one expandable row each, working in the active scene;
    /// expanding a row folds the others.
    /// </summary>
    public class SceneRightDetailsPanelManager : EntryGenericInstancer<DetailsEntityComponentViewEntry>
    {
        protected override void OnEntryToBeCreated(DetailsEntityComponentViewEntry entry)
        {
            entry.onComponentSelected += Entry_onComponentSelected;
            entry.UpdateActiveScene(StudioRuntimeUnity.sceneManager?.GetActiveIStudioScene());   // the selected entity's scene: its actions and edits go there
        }

        protected override void OnEntryToBeDestroyed(DetailsEntityComponentViewEntry entry)
        {
            entry.onComponentSelected -= Entry_onComponentSelected;
        }

        private void Entry_onComponentSelected(object sender, Entities.Components.EntityComponent e)
        {
            var selected = (DetailsEntityComponentViewEntry)sender;
            if (!selected.IsExpanded)
                return;
            foreach (DetailsEntityComponentViewEntry entry in entries)
            {
                if (entry != selected && entry.IsExpanded)
                    entry.ToggleExpand(false);
            }
        }
    }
}
