using System;
using UnityEngine;

namespace Assets.Studio2.Scripts.UI.DragAndDrop
{
    /// <summary>
    /// Lets an object of the 3D view take drops from the outliner (a live input on an actor, a character on an actor): a drop whose type
    /// is one of the receiver's valid types is passed on, others are refused.
    /// </summary>
    public class DragAndDropReceiver3D : MonoBehaviour
    {
        public event EventHandler<DragAndDropOperationEventArgs> onDragAndDropOperationReceived;

        public DragAndDropObjectType ValidTypes { get; private set; }
        public bool IsInitialized { get; private set; }

        public void SetReceiverValidTypes(DragAndDropObjectType validTypes)
        {
            ValidTypes = validTypes;
        }

        public void Initialize()
        {
            IsInitialized = true;
        }

        public bool Accepts(DragAndDropSenderInitializationArgs sender) =>
            IsInitialized && sender != null && sender.senderTypes != DragAndDropObjectType.NONE && (ValidTypes & sender.senderTypes) == sender.senderTypes;

        /// <summary>An outliner item is released over this object.</summary>
        public bool ReceiveDrop(DragAndDropSenderInitializationArgs sender)
        {
            if (!Accepts(sender))
                return false;
            onDragAndDropOperationReceived?.Invoke(this, new DragAndDropOperationEventArgs(sender.senderTypes, sender));
            return true;
        }
    }
}
