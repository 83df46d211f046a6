/*
 * List entry wrapping an Entity for an export scene hierarchy, showing the entity's name and
 * tracking an expanded flag.
 */
using Entities;
using Studio2.Scripts.Models;

namespace Assets.Studio2.Scripts.Views.ExporterView.UI
{
    public class ExportSceneHierarchyRootEntry : SelectedListDataViewEntryWithProperty<Entity>
    {
        protected override string ViewName => value.name;

        public override string displayName => ViewName;

        public bool IsRootAndLiveEntry => value.IsRoot() && value.isLive;
        
        public string EntityName => value.name;

        public bool IsExpanded { get; private set; }

        /// <summary>
        /// Flips the flag and raises a value change so listeners can redraw.
        /// </summary>
        public void ToggleExpand()
        {
            IsExpanded = !IsExpanded;
            RaiseOnValueChanged();
        }
    }
}
