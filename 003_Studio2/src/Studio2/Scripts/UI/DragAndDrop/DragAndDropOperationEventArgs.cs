using System;

namespace Assets.Studio2.Scripts.UI.DragAndDrop
{
    /// <summary>
    /// A drop on a receiver: the type of the dropped object (one of the receiver's valid types) and what the sender offered.
    /// </summary>
    public class DragAndDropOperationEventArgs : EventArgs
    {
        public DragAndDropObjectType operationType { get; }
        public DragAndDropSenderInitializationArgs sender { get; }

        public DragAndDropOperationEventArgs(DragAndDropObjectType operationType, DragAndDropSenderInitializationArgs sender)
        {
            this.operationType = operationType;
            this.sender = sender;
        }
    }
}
