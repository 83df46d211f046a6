/*
 * Unity view of the scene outliner. Each SceneElementType section is drawn by a
 * SceneOutlinerInstancer set up in the inspector, and this class forwards their UI events to an
 * ISceneOutlinerPresenter and applies the presenter's commands back to the instancers. Awake must
 * run first: it creates the presenter, subscribes to every instancer and gives each one a per-type
 * EventList that AddOutlinerItem and RemoveOutlinerItem later change. Teardown removes those
 * subscriptions and tears the presenter down. Clip and folder counts drive a shared "has clips or
 * folders" flag on the clip instancers, and each resize recomputes the top section's maximum
 * height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Assets.Studio2.Scripts.Views.SceneView.SceneOutliner;
using Entities.Abstractions.Generics;
using EntityTypes.Enums;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.Utilities.UnityComponentUtilities;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class SceneOutlinerView : SerializedPropertyBase, ISceneOutlinerView
    {
        /// <summary>
        /// Starts true and changes only through SetShowPanel, which also raises the value-changed
        /// notification.
        /// </summary>
        public bool ShowPanel { get; private set; } = true;
        
        /// <summary>
        /// Multiplied by the layout group's spacing to get the total gap space that
        /// CalculateSectionHeights subtracts.
        /// </summary>
        private const int SECTIONS_SPACING_ELEMENTS = 2;

        /// <summary>
        /// Every lookup indexes this directly, so an item type with no instancer throws
        /// KeyNotFoundException. Awake needs a GenericEntity entry, and the Clip entry is cast to
        /// SceneOutlinerInstancerClip for folder drops and the drop callback.
        /// </summary>
        [SerializeField]
        private SerializedDictionary<SceneElementType, SceneOutlinerInstancer> _entryInstancers;

        [Header("Sections")] [SerializeField]
        private ScrollRectWithMinMaxSize _topScrollRect;

        [SerializeField]
        private ScrollRectWithMinMaxSize _bottomScrollRect;

        [SerializeField]
        private VerticalLayoutGroup _sectionsLayoutGroup;

        [Header("Other")] [SerializeField]
        private SceneClipLengthInfoController _sceneClipLengthInfoController;

        [SerializeField]
        private UnityRectTransformCallbacks _unityRectTransformCallbacks;

        /// <summary>
        /// Filled in Awake with one list per instancer key. Each list is the data source handed to
        /// that instancer, so changing a list here is what adds or removes rows.
        /// </summary>
        private readonly Dictionary<SceneElementType, EventList<ISceneOutlinerItem>> _outlinerEntries = new Dictionary<SceneElementType, EventList<ISceneOutlinerItem>>();
        
        // Cached, as the value does not change with the scene or any other condition.
        private float? _sectionsLayoutGroupTotalSpacing;

        #region Commands

        [ContextMenu("Studio State/Toggle Export Panel Open")]
        public void ToggleExportMode()
        {
            // Only asks the presenter to flip the state; IsExportPanelOpen itself changes only
            // through SetIsExportPanelOpen.
            Presenter.ExportPanelVisibilityStateChanged(!IsExportPanelOpen);
        }

        #endregion

        #region Properties

        public bool IsExportPanelOpen { get; private set; }

        #endregion
        
        #region Interfaces

        public ISceneOutlinerPresenter Presenter { get; private set; }

        #endregion

        #region Methods

        protected override void Awake()
        {
            base.Awake();

            Presenter = new SceneOutlinerPresenter(this);
            // The feature flag defaults to false. When it is off, the generic entity section's
            // GameObject is deactivated but its instancer is still subscribed and initialized
            // below.
            bool showGenericEntities = Jalvorix.Configuration.SettingsManager.Current.GetValue<bool>("FeatureFlags.ShowGenericEntities", false);
            _entryInstancers[SceneElementType.GenericEntity].gameObject.SetActive(showGenericEntities);

            _unityRectTransformCallbacks.onRectTransformDimensionsChanged += UnityRectTransformCallbacks_onRectTransformDimensionsChanged;

            foreach (var instancer in _entryInstancers.Values)
            {
                instancer.onRenameEntry += Instancer_onRenameEntry;
                instancer.onEntrySelected += Instancer_onEntrySelected;
                instancer.onRequestContextMenu += Instancer_onRequestContextMenu;
                instancer.onEntryDoubleClicked += Instancer_onEntryDoubleClicked;
                instancer.onFoldingChanged += Instancer_onFoldingChanged;
                instancer.onAddButtonPressed += Instancer_onAddButtonPressed;
                instancer.onDropOnEntry += Instancer_onDropOnEntry;
            }

            // Runs after the subscriptions, so events an instancer raises while it initializes
            // already reach the handlers.
            foreach (var entry in _entryInstancers)
            {
                _outlinerEntries[entry.Key] = new EventList<ISceneOutlinerItem>();
                entry.Value.Initialize(_outlinerEntries[entry.Key]);
            }
        }

        public void Teardown()
        {
            // Removes exactly the handlers Awake added and then tears down the presenter; the
            // entry lists keep their contents.
            _unityRectTransformCallbacks.onRectTransformDimensionsChanged -= UnityRectTransformCallbacks_onRectTransformDimensionsChanged;

            foreach (var instancer in _entryInstancers.Values)
            {
                instancer.onRenameEntry -= Instancer_onRenameEntry;
                instancer.onEntrySelected -= Instancer_onEntrySelected;
                instancer.onRequestContextMenu -= Instancer_onRequestContextMenu;
                instancer.onEntryDoubleClicked -= Instancer_onEntryDoubleClicked;
                instancer.onFoldingChanged -= Instancer_onFoldingChanged;
                instancer.onAddButtonPressed -= Instancer_onAddButtonPressed;
                instancer.onDropOnEntry -= Instancer_onDropOnEntry;
            }

            Presenter.TeardownPresenter();
        }

        private void Instancer_onEntryDoubleClicked(object sender, ISceneOutlinerItem e)
        {
            Presenter.DoubleClickEntry(e);
        }

        private void Instancer_onRenameEntry(object sender, RenameEntryArgs e)
        {
            Presenter.RenameEntryRequest(e);
        }

        private void Instancer_onEntrySelected(object sender, SceneOutlinerEntry e)
        {
            // A null entry is forwarded as a null item to the presenter.
            Presenter.SelectSceneOutlinerItem(e != null ? e.value : null);
        }

        private void Instancer_onRequestContextMenu(object sender, ISceneOutlinerItem e)
        {
            Presenter.RequestContextMenu(e);
        }

        private async void Instancer_onAddButtonPressed(object sender, FloatingPanelHookOnRequest e)
        {
            // The sender must be a SceneOutlinerInstancer. Actor and Character sections go to the
            // presenter, and the Clip section creates a folder named "New folder", with failures
            // shown in an error popup. Any other section, for example Folder or GenericEntity,
            // throws NotImplementedException.
            SceneOutlinerInstancer instancer = sender as SceneOutlinerInstancer;
            switch (instancer.SceneElementType)
            {
                case SceneElementType.Actor:
                    Presenter.RequestAddActor(e);
                    break;
                case SceneElementType.Character:
                    Presenter.OpenImportCharacterPanel();
                    break;
                case SceneElementType.Clip:
                    try
                    {
                        await Presenter.CreateFolder("New folder");
                    }
                    catch (Exception ex)
                    {
                        ErrorPopupPanel.ShowMessage(ErrorCode.CREATE_CLIP_FOLDER_FAILED, ex, this.transform);
                    }
                    break;
                default:
                    throw new NotImplementedException(instancer.SceneElementType.ToString());
            }
        }

        /// <summary>A row dropped on an actor row goes to the actor, on a folder row to the clips section.</summary>
        private async void Instancer_onDropOnEntry(object sender, (ISceneOutlinerItem target, DragAndDropOperationEventArgs drop) e)
        {
            // An ErrorCodeException is shown with its own code, and any other failure is shown as
            // DRAG_AND_DROP_FAILED. Targets other than an actor or a clip folder are ignored.
            try
            {
                switch (e.target)
                {
                    case UIActor actor:
                        await actor.DragAndDropReceivedCallback(e.drop, actor);
                        break;
                    case UIClipFolder folder:
                        await ((SceneOutlinerInstancerClip)_entryInstancers[SceneElementType.Clip]).DropOnFolder(e.drop, folder);
                        break;
                }
            }
            catch (ErrorCodeException ex)
            {
                ErrorPopupPanel.ShowMessage(ex, this.transform);
            }
            catch (Exception ex)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DRAG_AND_DROP_FAILED, ex, this.transform);
            }
        }

        private void Instancer_onFoldingChanged(object sender, bool e)
        {
            SceneOutlinerInstancer instancer = sender as SceneOutlinerInstancer;
            // Saves each section's expanded state in player prefs under its collapsible section;
            // UpdateOutlinerSections reads it back.
            StudioRuntimeUnity.playerPrefs.SetCollapsibleSectionState(instancer.SceneElementType.GetCollapsibleSection(), e);
        }

        private void UnityRectTransformCallbacks_onRectTransformDimensionsChanged(object sender, EventArgs e)
        {
            CalculateSectionHeights();
        }

        /// <summary>
        /// Called after resize of the scene outliner
        /// </summary>
        [ContextMenu("Calculate section heights")]
        public void CalculateSectionHeights()
        {
            // The top section may use half of the height left after the gaps. For example, a
            // height of 600 with spacing 10 gives (600 - 20) / 2 = 290. ForceExecuteUpdateSize
            // then applies the new limit at once.
            _topScrollRect.m_verticalMax = (UnityHelper.GetRectTransform(this.transform).rect.height - GetSectionsLayoutGroupTotalSpacing()) / 2;
            _topScrollRect.ForceExecuteUpdateSize();
        }

        private float GetSectionsLayoutGroupTotalSpacing()
        {
            // Computed once on first use, so later runtime changes to the layout group's spacing
            // are not picked up.
            if (!_sectionsLayoutGroupTotalSpacing.HasValue)
            {
                _sectionsLayoutGroupTotalSpacing = _sectionsLayoutGroup.spacing * SECTIONS_SPACING_ELEMENTS;
            }
            
            return _sectionsLayoutGroupTotalSpacing.Value;
        }

        public void SelectItem(ISceneOutlinerItem item)
        {
            // A null item is ignored. The row is first selected in the item's own section; if the
            // item sits in a clip folder, the folder's instancer also selects the child. That
            // instancer must implement ISceneOutlinerParentInstancer or the call throws
            // InvalidCastException.
            if (item == null) return;
            _entryInstancers[item.ItemType].SelectOutlinerItem(item);

            if (item is ISupportsFolder supportsFolder && supportsFolder.CurrentFolder is UIClipFolder folder)
            {
                if (_entryInstancers[folder.ItemType] is ISceneOutlinerParentInstancer parentInstancer)
                {
                    parentInstancer.SelectChildItem(item);
                }
                else
                {
                    throw new InvalidCastException($"Entry instancer for folder item {folder.ItemType} does not have interface {nameof(ISceneOutlinerParentInstancer)}");
                }
            }
        }

        public void DeselectItem(ISceneOutlinerItem item)
        {
            // Mirrors SelectItem: it deselects in the item's own section and, for an item inside a
            // clip folder, also in the folder's parent instancer.
            if (item == null) return;
            _entryInstancers[item.ItemType].DeselectOutlinerItem(item);

            if (item is ISupportsFolder supportsFolder && supportsFolder.CurrentFolder is UIClipFolder folder)
            {
                if (_entryInstancers[folder.ItemType] is ISceneOutlinerParentInstancer parentInstancer)
                {
                    parentInstancer.DeselectChildItem(item);
                }
                else
                {
                    throw new InvalidCastException($"Entry instancer for folder item {folder.ItemType} does not have interface {nameof(ISceneOutlinerParentInstancer)}");
                }
            }
        }

        public void SecondarySelectSceneOutlinerItem(ISceneOutlinerItem item, Relationship relationship)
        {
            // Unlike SelectItem, there is no null check, so the item must be non-null.
            _entryInstancers[item.ItemType].SecondarySelectEntryFromValue(item, relationship);
        }

        public void SecondaryDeselectAll()
        {
            foreach (var instancer in _entryInstancers.Values)
            {
                instancer.SecondaryDeselectAll();
            }
        }
        
        public void SetUserCanCreate(bool userCanCreate)
        {
            foreach (var instancer in _entryInstancers.Values)
            {
                instancer.SetUserCanCreate(userCanCreate);
            }
        }
        
        public void SetIsExportPanelOpen(bool isExportPanelOpen)
        {
            // The flag is stored and forwarded only to instancers that implement
            // ISceneOutlinerClipsInstancer.
            IsExportPanelOpen = isExportPanelOpen;
            foreach (var instancer in _entryInstancers.Values)
            {
                if (instancer is ISceneOutlinerClipsInstancer clipsInstancer) 
                    clipsInstancer.SetIsExportPanelOpen(isExportPanelOpen);
            }
        }

        public void SetActiveClip(UIClip activeClip)
        {
            foreach (var instancer in _entryInstancers.Values)
            {
                instancer.SetActiveClip(activeClip);
            }
        }

        public void UpdateOutlinerSections()
        {
            foreach (var entry in _entryInstancers)
            {
                // Restores each section's stored expanded state, defaulting to expanded when none
                // is saved, and turns new-entry notification back on after UnloadAndReset switched
                // it off.
                entry.Value.SetIsExpanded(StudioRuntimeUnity.playerPrefs.GetCollapsibleSectionState(entry.Key.GetCollapsibleSection(), true));
                entry.Value.SetNotifyOnNewEntries(true);
            }
        }

        public void AddOutlinerItem(ISceneOutlinerItem item)
        {
            EventList<ISceneOutlinerItem> outlinerEntries = _outlinerEntries[item.ItemType];

            // Duplicates are ignored, so adding the same item twice neither duplicates its row nor
            // recomputes the clip flag.
            if (outlinerEntries.Contains(item))
                return;

            outlinerEntries.Add(item);
            OnEntryAddedRemoved(item);
        }

        public void RemoveOutlinerItem(ISceneOutlinerItem item)
        {
            EventList<ISceneOutlinerItem> outlinerEntries = _outlinerEntries[item.ItemType];

            // Removing an item that is not listed does nothing, so the clip flag is only
            // recomputed after a real change.
            if (!outlinerEntries.Contains(item))
                return;

            outlinerEntries.Remove(item);
            OnEntryAddedRemoved(item);
        }

        private void OnEntryAddedRemoved(ISceneOutlinerItem item)
        {
            // Only clip and folder changes recompute the flag, which is true while either list is
            // non-empty. For example, removing the last clip while one folder remains keeps it
            // true.
            if (item.ItemType == SceneElementType.Clip || item.ItemType == SceneElementType.Folder)
            {
                bool hasClips = _outlinerEntries[SceneElementType.Clip].Count > 0 || _outlinerEntries[SceneElementType.Folder].Count > 0;
                foreach (var entryInstancer in _entryInstancers.Values.Where(x => x is ISceneOutlinerClipsInstancer).Cast<ISceneOutlinerClipsInstancer>())
                {
                    entryInstancer.SetHasClipsOrFolders(hasClips);
                }
            }
        }

        public void UnloadAndReset()
        {
            // Clearing the lists empties the rows the instancers show. Each instancer then drops
            // its active clip, stops new-entry notification and, for clip instancers, resets the
            // clip flag; subscriptions and the presenter stay in place.
            foreach (var entries in _outlinerEntries.Values)
            {
                entries.Clear();
            }

            foreach (var instancer in _entryInstancers)
            {
                instancer.Value.SetActiveClip(null);
                instancer.Value.SetNotifyOnNewEntries(false);
                if (instancer.Value is ISceneOutlinerClipsInstancer clipsInstancer)
                {
                    clipsInstancer.SetHasClipsOrFolders(false);
                }
            }
        }

        public void SetClipSectionDragAndDropReceiverCallback(Func<DragAndDropOperationEventArgs, UIClipFolder, Task> dragAndDropReceivedCallback)
        {
            (_entryInstancers[SceneElementType.Clip] as SceneOutlinerInstancerClip)
                .SetDragAndDropReceiverCallback(dragAndDropReceivedCallback);
        }

        /// <summary>
        /// Sets whether the panel is shown and notifies listeners of the change.
        /// </summary>
        /// <param name="showPanel"></param>
        public void SetShowPanel(bool showPanel)
        {
            ShowPanel = showPanel;
            RaiseOnValueChanged();
        }

        public void UpdateClipLengthLimitInfo(UpdateClipLengthLimitEventArgs args)
        {
            // Only forwards the totals; the info controller decides how to show them.
            _sceneClipLengthInfoController.UpdateTotalSceneClipsDuration(args.TotalClipsSeconds, args.TotalClipsDurationText, args.TotalClipsDurationDescription);
        }

        public void ItemFolderChanged(ItemFolderChangedEventArgs args)
        {
            // Only the moved item's own section refilters its rows; other sections are not
            // touched.
            _entryInstancers[args.Item.ItemType].FilterDataSource();
        }

        #endregion
    }
}
