/*
 * Shows one outliner item as a row. Owners set its display state, and the row turns clicks,
 * double-clicks, right clicks, drops and name edits into events. Clicks, double-clicks and right
 * clicks fire only while the item is interactable. A drag starts only from a row with a
 * DragPayload, and a drop reads that payload from the dragged row. A rename goes from StartRename,
 * called directly or through the item's own request, to SubmitRename.
 */
using System;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Jalvorix.Smartsuit.Studio;
using UnityEngine.EventSystems;

namespace Assets.Studio2.Scripts.Views.SceneView.SceneOutliner
{
    /// <summary>
    /// One row of a scene outliner section: shows an outliner item and reports what the user does with it to its instancer.
    /// </summary>
    public class SceneOutlinerEntry : DataViewEntry<ISceneOutlinerItem>, IBeginDragHandler, IDragHandler, IDropHandler
    {
        public event EventHandler onSelectRequested;
        public event EventHandler<string> onRenameRequested;
        public event EventHandler onDoubleClicked;
        public event EventHandler onContextMenuRequested;
        public event EventHandler<DragAndDropOperationEventArgs> onDropReceived;

        public bool IsSelected { get; private set; }
        public bool IsSecondarySelected { get; private set; }
        public Relationship SelectionRelationship { get; private set; }
        public bool IsActiveClip { get; private set; }
        public bool IsRenaming { get; private set; }

        protected override string ViewName => value?.Name;

        /// <summary>What a drag of the row carries: a live input, a character or a clip; other rows are not dragged.</summary>
        public DragAndDropSenderInitializationArgs DragPayload => value switch
        {
            UILiveInput liveInput => liveInput.SenderInitializationArgs,
            UICharacter character => character.SenderInitializationArgs,
            UIClip clip => clip.SenderInitializationArgs,
            _ => null
        };

        protected override void OnEntryStart()
        {
            // This subscription is paired with the removal in OnEntryDestroyed. Without that
            // removal, the item would keep calling StartRename on a destroyed row.
            value.onStartRenameRequested += Value_onStartRenameRequested;
        }

        public override void OnEntryDestroyed()
        {
            value.onStartRenameRequested -= Value_onStartRenameRequested;
        }

        private void Value_onStartRenameRequested(object sender, EventArgs e)
        {
            StartRename();
        }

        public void SetSelected(bool isSelected)
        {
            IsSelected = isSelected;
        }

        public void SetSecondarySelected(bool isSecondarySelected, Relationship relationship)
        {
            IsSecondarySelected = isSecondarySelected;
            // The relationship is dropped when clearing, so SetSecondarySelected(false,
            // Relationship.Parent) stores None.
            SelectionRelationship = isSecondarySelected ? relationship : Relationship.None;
        }

        public void SetIsActiveClip(bool isActiveClip)
        {
            IsActiveClip = isActiveClip;
        }

        /// <summary>Click on the row.</summary>
        public void Select()
        {
            if (value.IsInteractable)
                onSelectRequested?.Invoke(this, EventArgs.Empty);
        }

        public void DoubleClick()
        {
            if (value.IsInteractable)
                onDoubleClicked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Right click on the row.</summary>
        public void OpenContextMenu()
        {
            // This blocks only items that implement IOutlinerHasContextMenu and report
            // HasContextMenu as false. Items that do not implement it still open a menu.
            if (value.IsInteractable && value is not IOutlinerHasContextMenu { HasContextMenu: false })
                onContextMenuRequested?.Invoke(this, EventArgs.Empty);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Clearing pointerDrag cancels the drag in Unity's event system. Rows that are not a
            // live input, character or clip therefore can neither be dragged nor dropped.
            if (DragPayload == null)
                eventData.pointerDrag = null;
        }

        /// <summary>
        /// Unity picks the drag source by its IDragHandler, so this empty handler is what lets the
        /// row start a drag at all.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
        }

        /// <summary>A dragged row is released on this one.</summary>
        public void OnDrop(PointerEventData eventData)
        {
            // A dragged object that is not a row, or a row without a payload, gives null here, and
            // the drop is ignored.
            DragAndDropSenderInitializationArgs payload = eventData.pointerDrag?.GetComponent<SceneOutlinerEntry>()?.DragPayload;
            if (payload != null)
                onDropReceived?.Invoke(this, new DragAndDropOperationEventArgs(payload.senderTypes, payload));
        }

        public void StartRename()
        {
            // Items that do not implement IOutlinerRenameable can always be renamed.
            IsRenaming = value is not IOutlinerRenameable { canBeRenamed: false };
        }

        /// <summary>End of editing the name field: an empty or unchanged name is no rename.</summary>
        public void SubmitRename(string newName)
        {
            // Only one submit per StartRename raises anything. IsRenaming is cleared before the
            // name checks, so an empty or unchanged name also ends editing.
            if (!IsRenaming)
                return;
            IsRenaming = false;
            // The comparison uses the untrimmed text: with the name "Walk", "Run " passes and is
            // raised as "Run".
            if (string.IsNullOrWhiteSpace(newName) || newName == value.Name)
                return;
            onRenameRequested?.Invoke(this, newName.Trim());
        }
    }
}
