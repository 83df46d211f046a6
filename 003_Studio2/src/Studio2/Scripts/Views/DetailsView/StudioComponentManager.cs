using Studio2.Scripts.Models;
using Studio2.Scripts.Views.DetailsView.Cells;
using StudioRuntimes;

namespace Studio2.Scripts.Views.DetailsView
{
    /// <summary>
    /// The list of a component's exposed properties in the details panel, one cell each.
    /// </summary>
    public class StudioComponentManager : EntryGenericInstancer<DetailsPropertyCell>
    {
        private IStudioScene _activeScene;

        public void UpdateActiveScene(IStudioScene activeScene)
        {
            _activeScene = activeScene;
            foreach (DetailsPropertyCell cell in entries)
                cell.SetActiveScene(activeScene);
        }

        /// <summary>A property under <paramref name="path"/> changed (a remote change, an undo): its cells show the new value.</summary>
        public void UpdateChildrenValues(string path)
        {
            foreach (DetailsPropertyCell cell in entries)
            {
                if (string.IsNullOrEmpty(path) || cell.value.path.StartsWith(path))
                    cell.RefreshValue();
            }
        }

        protected override void OnEntryToBeCreated(DetailsPropertyCell entry)
        {
            entry.SetActiveScene(_activeScene);
        }
    }
}
