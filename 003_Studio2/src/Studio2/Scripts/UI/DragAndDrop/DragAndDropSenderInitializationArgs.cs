/*
 * Bundles what a dragged outliner item offers: its type flags plus optional payloads, namely a
 * body-capture, glove or face live action, a clip player, an entity and a character.
 * DragAndDropReceiver3D checks the flags and passes the whole bundle on, and the listener reads
 * whichever payload fits.
 */
using Entities;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation.ClipPlayer;

namespace Assets.Studio2.Scripts.UI.DragAndDrop
{
    /// <summary>
    /// What an outliner item offers when it is dragged: its type and the object a receiver gets.
    /// </summary>
    public class DragAndDropSenderInitializationArgs
    {
        /// <summary>
        /// DragAndDropReceiver3D accepts a drop only when these flags are not NONE and all of them
        /// lie within its ValidTypes. For example, a sender carrying two flags is refused by a
        /// receiver that allows only one of them.
        /// </summary>
        public DragAndDropObjectType senderTypes;
        public BodyCaptureLiveAction suitLiveAction;
        public SmartgloveLiveAction gloveLiveAction;
        public FaceCaptureLiveAction faceLiveAction;
        public IClipPlayer clipPlayerToSend;
        public Entity entityToSend;
        public Entity characterToSend;

        /// <summary>
        /// Every payload defaults to null, so a caller fills only the one that matches its type.
        /// Nothing here checks that the type and the payload agree.
        /// </summary>
        public DragAndDropSenderInitializationArgs(DragAndDropObjectType senderTypes, BodyCaptureLiveAction suitLiveAction = null,
            SmartgloveLiveAction gloveLiveAction = null, FaceCaptureLiveAction faceLiveAction = null, IClipPlayer clipPlayerToSend = null,
            Entity entityToSend = null, Entity characterToSend = null)
        {
            this.senderTypes = senderTypes;
            this.suitLiveAction = suitLiveAction;
            this.gloveLiveAction = gloveLiveAction;
            this.faceLiveAction = faceLiveAction;
            this.clipPlayerToSend = clipPlayerToSend;
            this.entityToSend = entityToSend;
            this.characterToSend = characterToSend;
        }

        /// <summary>
        /// These properties read the public fields, so a later write to a field shows through them.
        /// entityToSend has no such property and is read only through its field.
        /// </summary>
        public BodyCaptureLiveAction BodyCaptureLiveActionToSend => suitLiveAction;
        public SmartgloveLiveAction SmartgloveLiveActionToSend => gloveLiveAction;
        public FaceCaptureLiveAction FaceCaptureLiveActionToSend => faceLiveAction;
        public IClipPlayer ClipPlayerToSend => clipPlayerToSend;
        public Entity CharacterObjectToSend => characterToSend;
    }
}
