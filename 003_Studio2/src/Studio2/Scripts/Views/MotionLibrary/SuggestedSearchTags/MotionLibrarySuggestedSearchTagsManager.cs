using System;
using Studio2.Scripts.Models;
using Studio2.Scripts.UI.Tags;
namespace Studio2.Scripts.Views.MotionLibrary.SuggestedSearchTags
{
    /// <summary>
    /// Dynamically fills all the Suggested Search Items at runtime from a given Data Source,
    /// Meant to be added to the Suggested Search Tags Container - does not manage the visibility of the container.
    /// type - view
    /// parent - view behaviour
    /// child(ren) - GenericTagEntry
    /// </summary>
    public class MotionLibrarySuggestedSearchTagsManager : EntryGenericInstancer<GenericTagEntry>
    {
        public event EventHandler<string> onTagButtonClicked;

        protected override void OnEntryToBeCreated(GenericTagEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            entry.onTagClicked += Entry_onSearchTagClicked;
        }

        protected override void OnEntryToBeDestroyed(GenericTagEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);
            entry.onTagClicked -= Entry_onSearchTagClicked;
        }

        private void Entry_onSearchTagClicked(object sender, string tagName)
        {
            onTagButtonClicked?.Invoke(this, tagName);
        }
    }
}
