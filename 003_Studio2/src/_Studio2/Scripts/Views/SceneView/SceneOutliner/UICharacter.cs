/*
 * Holds the outliner-side state of a character: visibility, the item it is retargeted to, camera
 * follow and its own transform handles. Each setter stores the new value and then raises the base
 * value-updated notification so the row can redraw. The drag-and-drop sender arguments are fixed
 * at construction.
 */
using System;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Entities.Extensions;
using Entities.Helper.Enums;
using EntityTypes.Enums;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class UICharacter : BaseSceneOutlinerItem, IHasVisibilityState, IHasCameraFollow, IRetargetable, IHasTransformHandles
    {
        public EntityVisibilityState VisibilityState { get; private set; }
        public bool IsVisible => VisibilityState.IsVisible();
        /// <summary>
        /// Starts as null, which IsRetargeted reads as "not retargeted"; passing null to
        /// SetRetargetedTo clears the retarget again.
        /// </summary>
        public IRetargetable RetargetedTo { get; private set; } = null;
        public bool IsRetargeted => RetargetedTo != null;
        public bool IsFollowedByCamera { get; private set; }
        public DragAndDropSenderInitializationArgs SenderInitializationArgs { get; }
        /// <summary>
        /// Each character gets its own UITransform, so handle changes on one character never reach
        /// another.
        /// </summary>
        public UITransform Transform { get; private set; } = new UITransform();

        public UICharacter(string name, Guid guid, DragAndDropSenderInitializationArgs senderInitializationArgs) : base(name, guid, SceneElementType.Character)
        {
            SenderInitializationArgs = senderInitializationArgs;
        }

        public void SetRetargetedTo(IRetargetable retargetable)
        {
            RetargetedTo = retargetable;
            RaiseOnValueUpdated();
        }

        public void SetVisibilityState(EntityVisibilityState visibilityState)
        {
            VisibilityState = visibilityState;
            RaiseOnValueUpdated();
        }

        public void SetIsFollowedByCamera(bool isFollowedByCamera)
        {
            IsFollowedByCamera = isFollowedByCamera;
            RaiseOnValueUpdated();
        }
    }
}
