/*
 * Keeps one row per shown item of an event list and passes the rows' user actions on as section
 * events that carry the item. Initialize subscribes to the list's add and remove events, which
 * refilter at once, and to each item's value updates, which only raise a flag that Update turns
 * into a refilter on the next frame. FilterDataSource is the one place where rows are created,
 * destroyed and ordered, so Entries and the child order under the container always follow the
 * rule's filtered, sorted list. OnDestroy unsubscribes only if Initialize ran.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Studio2.Scripts.FilteredEventLists.Rules;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Entities.Abstractions.Generics;
using EntityTypes.Enums;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.SceneOutliner
{
    /// <summary>
    /// One section of the scene outliner (actors, characters, clips, live inputs, …): keeps a row per shown item of its list,
    /// the shown items being the interactable ones outside any folder, sorted by name.
    /// </summary>
    public class SceneOutlinerInstancer : MonoBehaviour
    {
        public event EventHandler<RenameEntryArgs> onRenameEntry;
        public event EventHandler<SceneOutlinerEntry> onEntrySelected;
        public event EventHandler<ISceneOutlinerItem> onRequestContextMenu;
        public event EventHandler<ISceneOutlinerItem> onEntryDoubleClicked;
        public event EventHandler<(ISceneOutlinerItem target, DragAndDropOperationEventArgs drop)> onDropOnEntry;
        public event EventHandler<bool> onFoldingChanged;
        public event EventHandler<FloatingPanelHookOnRequest> onAddButtonPressed;

        [SerializeField] private SceneElementType _sceneElementType;
        [SerializeField] private SceneOutlinerEntry _entryPrefab;
        [SerializeField] private Transform _container;
        [SerializeField] private FloatingPanelHookOnRequest _addButtonHook;

        /// <summary>
        /// FilterList picks which items get a row and SortList sets their order; a subclass reaches
        /// it through this field.
        /// </summary>
        protected readonly SceneOutlinerEntryRule rule = new SceneOutlinerEntryRule();
        private readonly List<SceneOutlinerEntry> _entries = new List<SceneOutlinerEntry>();
        private EventList<ISceneOutlinerItem> _dataSource;
        /// <summary>
        /// Set from any thread by Item_onValueUpdated and read in Update, so several item changes
        /// within one frame cost a single pass.
        /// </summary>
        private volatile bool _filterPending;

        public SceneElementType SceneElementType => _sceneElementType;
        public IReadOnlyList<SceneOutlinerEntry> Entries => _entries;
        public bool IsExpanded { get; private set; } = true;
        public bool UserCanCreate { get; private set; }
        public bool NotifyOnNewEntries { get; private set; }

        /// <summary>
        /// Subscribes to the items already in the list and then builds the first rows; until this
        /// runs there are no rows and FilterDataSource has no list.
        /// </summary>
        public void Initialize(EventList<ISceneOutlinerItem> dataSource)
        {
            _dataSource = dataSource;
            _dataSource.onItemAdded += DataSource_onItemAdded;
            _dataSource.onItemRemoved += DataSource_onItemRemoved;
            foreach (ISceneOutlinerItem item in _dataSource)
                item.onValueUpdated += Item_onValueUpdated;
            FilterDataSource();
        }

        private void OnDestroy()
        {
            // Without Initialize there is no list and nothing to unsubscribe.
            if (_dataSource == null)
                return;
            _dataSource.onItemAdded -= DataSource_onItemAdded;
            _dataSource.onItemRemoved -= DataSource_onItemRemoved;
            foreach (ISceneOutlinerItem item in _dataSource)
                item.onValueUpdated -= Item_onValueUpdated;
        }

        private void DataSource_onItemAdded(object sender, ISceneOutlinerItem item)
        {
            item.onValueUpdated += Item_onValueUpdated;
            FilterDataSource();
        }

        private void DataSource_onItemRemoved(object sender, ISceneOutlinerItem item)
        {
            item.onValueUpdated -= Item_onValueUpdated;
            FilterDataSource();
        }

        /// <summary>An item changed (its name, or whether it is interactable, e.g. an actor outside the clip being viewed): rows follow.</summary>
        private void Item_onValueUpdated(object sender, EventArgs e)
        {
            _filterPending = true;
        }

        private void Update()
        {
            if (!_filterPending)
                return;
            // The flag is cleared before the pass, so an item change that arrives during the pass
            // sets it again and leads to one more pass on the next frame.
            _filterPending = false;
            FilterDataSource();
        }

        /// <summary>
        /// Brings the rows in line with the list: rows for new items, none for gone ones, in sorted order. Items change on
        /// the device threads too (a live input going live), so one pass runs at a time.
        /// </summary>
        public void FilterDataSource()
        {
            lock (_entries)
            {
                // Computed once and made a list, because it is searched by Contains and IndexOf
                // below.
                List<ISceneOutlinerItem> shown = rule.SortList(rule.FilterList(_dataSource)).ToList();

                // ToList copies the rows to drop first, because DestroyEntry removes from
                // _entries, and changing a list while it is being enumerated throws.
                foreach (SceneOutlinerEntry entry in _entries.Where(x => !shown.Contains(x.value)).ToList())
                    DestroyEntry(entry);

                for (int i = 0; i < shown.Count; i++)
                {
                    // An existing row is reused, which keeps its selection state; only items
                    // without a row get a new one.
                    SceneOutlinerEntry entry = GetEntry(shown[i]) ?? CreateEntry(shown[i]);
                    // Puts each row at its sorted place under the container; for example, with
                    // shown [A, B, C] and rows for B and A, A moves to 0, B to 1, and C is created
                    // and placed at 2.
                    entry.transform.SetSiblingIndex(i);
                }
                // Every remaining row's item is in shown, so IndexOf never returns -1 here, and
                // Entries ends up in display order.
                _entries.Sort((a, b) => shown.IndexOf(a.value).CompareTo(shown.IndexOf(b.value)));
            }
        }

        private SceneOutlinerEntry CreateEntry(ISceneOutlinerItem item)
        {
            SceneOutlinerEntry entry = Instantiate(_entryPrefab, _container);
            // Makes the copy active even when the prefab is stored inactive.
            entry.gameObject.SetActive(true);
            entry.InitializeData(item);
            entry.onSelectRequested += Entry_onSelectRequested;
            entry.onRenameRequested += Entry_onRenameRequested;
            entry.onDoubleClicked += Entry_onDoubleClicked;
            entry.onContextMenuRequested += Entry_onContextMenuRequested;
            entry.onDropReceived += Entry_onDropReceived;
            _entries.Add(entry);
            // Runs after the row has its item, its handlers and its place in _entries.
            OnEntryCreated(entry);
            return entry;
        }

        private void DestroyEntry(SceneOutlinerEntry entry)
        {
            entry.onSelectRequested -= Entry_onSelectRequested;
            entry.onRenameRequested -= Entry_onRenameRequested;
            entry.onDoubleClicked -= Entry_onDoubleClicked;
            entry.onContextMenuRequested -= Entry_onContextMenuRequested;
            entry.onDropReceived -= Entry_onDropReceived;
            entry.OnEntryDestroyed();
            _entries.Remove(entry);
            // A selected row that goes away raises a selection of null, so listeners drop a
            // selection that no longer has a row.
            if (entry.IsSelected)
                onEntrySelected?.Invoke(this, null);
            Destroy(entry.gameObject);
        }

        protected virtual void OnEntryCreated(SceneOutlinerEntry entry)
        {
        }

        /// <summary>
        /// Gives null when the item has no row, which makes the select and deselect methods below
        /// do nothing for items that are filtered out.
        /// </summary>
        protected SceneOutlinerEntry GetEntry(ISceneOutlinerItem item) => _entries.FirstOrDefault(x => x.value == item);

        private void Entry_onSelectRequested(object sender, EventArgs e) => onEntrySelected?.Invoke(this, (SceneOutlinerEntry)sender);

        private void Entry_onRenameRequested(object sender, string newName) =>
            onRenameEntry?.Invoke(this, new RenameEntryArgs(((SceneOutlinerEntry)sender).value, newName));

        private void Entry_onDoubleClicked(object sender, EventArgs e) => onEntryDoubleClicked?.Invoke(this, ((SceneOutlinerEntry)sender).value);

        private void Entry_onContextMenuRequested(object sender, EventArgs e) => onRequestContextMenu?.Invoke(this, ((SceneOutlinerEntry)sender).value);

        /// <summary>
        /// Passes the target row's item together with the drop's arguments.
        /// </summary>
        private void Entry_onDropReceived(object sender, DragAndDropOperationEventArgs e) => onDropOnEntry?.Invoke(this, (((SceneOutlinerEntry)sender).value, e));

        public void SelectOutlinerItem(ISceneOutlinerItem item) => GetEntry(item)?.SetSelected(true);

        public void DeselectOutlinerItem(ISceneOutlinerItem item) => GetEntry(item)?.SetSelected(false);

        public void SecondarySelectEntryFromValue(ISceneOutlinerItem item, Relationship relationship) =>
            GetEntry(item)?.SetSecondarySelected(true, relationship);

        public void SecondaryDeselectAll()
        {
            foreach (SceneOutlinerEntry entry in _entries)
                entry.SetSecondarySelected(false, Relationship.None);
        }

        public void SetUserCanCreate(bool userCanCreate)
        {
            UserCanCreate = userCanCreate;
        }

        public void SetActiveClip(UIClip activeClip)
        {
            foreach (SceneOutlinerEntry entry in _entries)
                entry.SetIsActiveClip(activeClip != null && entry.value == activeClip);
        }

        public void SetIsExpanded(bool isExpanded)
        {
            IsExpanded = isExpanded;
            // The state is still recorded when there is no container.
            if (_container != null)
                _container.gameObject.SetActive(isExpanded);
        }

        public void SetNotifyOnNewEntries(bool notifyOnNewEntries)
        {
            NotifyOnNewEntries = notifyOnNewEntries;
        }

        /// <summary>The section header's fold button.</summary>
        public void ToggleFolding()
        {
            SetIsExpanded(!IsExpanded);
            // Listeners receive the new state, after it has been applied.
            onFoldingChanged?.Invoke(this, IsExpanded);
        }

        /// <summary>The section header's add button (shown only to users who can create).</summary>
        public void PressAddButton()
        {
            // Without create rights the press does nothing.
            if (UserCanCreate)
                onAddButtonPressed?.Invoke(this, _addButtonHook);
        }
    }
}
