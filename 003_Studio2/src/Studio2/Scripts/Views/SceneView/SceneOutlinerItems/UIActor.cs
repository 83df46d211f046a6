/*
 * Models an actor entry in the Scene Outliner: its visibility, retarget target, camera-follow
 * flag, paired input devices and attached coil. Every setter stores the value and calls
 * RaiseOnValueUpdated so the outliner redraws the entry; AttachCoil and DetachCoil skip the event
 * when nothing changes. GetSecondarySelections adds the paired devices and the coil to the base
 * result, so selecting the actor also highlights them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using DeviceLibrary;
using Entities.Extensions;
using Entities.Helper;
using Entities.Helper.Enums;
using EntityTypes.Enums;
using Studio2.Scripts.Utilities;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class UIActor : BaseSceneOutlinerItem, IHasVisibilityState, IHasCameraFollow, IRetargetable, IHasTransformHandles
    {
        /// <summary>
        /// Visibility state including actor, character, bones and attachments.
        /// </summary>
        public EntityVisibilityState VisibilityState { get; private set; }
        
        /// <summary>
        /// Derived from VisibilityState on every read through the IsVisible extension, so it
        /// follows SetVisibilityState without any separate storage.
        /// </summary>
        public bool IsVisible => VisibilityState.IsVisible();
        
        public bool IsRetargeted => RetargetedTo != null;
        public IRetargetable RetargetedTo { get; private set; }

        public UILiveInput PairedSuit { get; private set; }
        public UILiveInput PairedGloveLeft { get; private set; }
        public UILiveInput PairedGloveRight { get; private set; }
        public UILiveInput PairedFace { get; private set; }
        public UICoilDevice AttachedCoil { get; private set; }
        /// <summary>
        /// Holds every paired input in the order it was paired, including device types that have no
        /// dedicated slot. The four Paired slots above are filled only for body, left glove, right
        /// glove and face.
        /// </summary>
        public List<UILiveInput> PairedDevices { get; private set; } = new();

        public bool IsPairedBodyLive => PairedSuit?.IsLive ?? false;
        public bool IsPairedHandLeftLive => PairedGloveLeft?.IsLive ?? false;
        public bool IsPairedHandRightLive => PairedGloveRight?.IsLive ?? false;
        public bool IsPairedFaceLive => PairedFace?.IsLive ?? false;
        public bool IsAttachedCoilLive => AttachedCoil?.IsLive ?? false;
        /// <summary>
        /// When the list is null, the null-conditional Count compares as false, so this reads false
        /// instead of throwing.
        /// </summary>
        public bool HasPairedDevices => PairedDevices?.Count > 0;
        public bool IsCoilProAttached => AttachedCoil != null;
        
        public bool IsBodyDevicePaired => PairedSuit != null;
        public bool IsHandLeftDevicePaired => PairedGloveLeft != null;
        public bool IsHandRightDevicePaired => PairedGloveRight != null;
        public bool IsFaceDevicePaired => PairedFace != null;
        public UITransform Transform { get; private set; } = new();
        public bool IsFollowedByCamera { get; private set; }
        
        public Func<DragAndDropOperationEventArgs, UIActor, Task> DragAndDropReceivedCallback { get; }

        public UIActor(string name, Guid guid, Func<DragAndDropOperationEventArgs, UIActor, Task> dragAndDropReceivedCallback) : base(name, guid, SceneElementType.Actor)
        {
            DragAndDropReceivedCallback = dragAndDropReceivedCallback;
        }

        /// <summary>
        /// Use mainly for updating the left panel display of what actor / character the actor is retargeted to.
        /// </summary>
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

        /// <summary>
        /// Returns true if actor visible or his character visible.
        /// </summary>
        public bool IsSelfOrCharacterVisible()
        {
            if (IsVisible) return true;
            // Also counts as visible when the actor is retargeted to something that reports a
            // visibility state and is visible. A target that does not implement
            // IHasVisibilityState never makes this true.
            if (RetargetedTo is IHasVisibilityState { IsVisible: true }) return true;
            return false;
        }

        public void SetIsFollowedByCamera(bool isFollowedByCamera)
        {
            IsFollowedByCamera = isFollowedByCamera;
            RaiseOnValueUpdated();
        }

        public void PairDevice(UILiveInput input)
        {
            // Only the four listed types fill a slot. Any other type is still added to
            // PairedDevices below, so it counts toward HasPairedDevices and
            // HasPairedDiagnosticsDevice.
            switch (input.DeviceType)
            {
                case InputDeviceTypes.BodyCapture:
                    PairedSuit = input;
                    break;
                case InputDeviceTypes.SmartgloveLeft:
                    PairedGloveLeft = input;
                    break;
                case InputDeviceTypes.SmartgloveRight:
                    PairedGloveRight = input;
                    break;
                case InputDeviceTypes.FaceCapture:
                    PairedFace = input;
                    break;
            }
            
            PairedDevices.Add(input);

            RaiseOnValueUpdated();
        }

        /// <summary>
        /// Clears the slot that matches the input's device type and removes one occurrence of the
        /// input from PairedDevices. List.Remove returns quietly when the input is not in the list.
        /// </summary>
        public void UnpairDevice(UILiveInput input)
        {
            switch(input.DeviceType)
            {
                case InputDeviceTypes.BodyCapture:
                    PairedSuit = null;
                    break;
                case InputDeviceTypes.SmartgloveLeft:
                    PairedGloveLeft = null;
                    break;
                case InputDeviceTypes.SmartgloveRight:
                    PairedGloveRight = null;
                    break;
                case InputDeviceTypes.FaceCapture:
                    PairedFace = null;
                    break;
            }
            
            PairedDevices.Remove(input);

            RaiseOnValueUpdated();
        }

        public bool HasPairedDiagnosticsDevice()
        {
            // True when at least one paired input reports diagnostics support; an empty list gives
            // false.
            return PairedDevices.Exists(x => x.HasDiagnostics);
        }

        public void AttachCoil(UICoilDevice coil)
        {
            if (AttachedCoil == coil)
                return;
            AttachedCoil = coil;
            RaiseOnValueUpdated();
        }

        public void DetachCoil()
        {
            if (AttachedCoil == null)
                return;
            AttachedCoil = null;
            RaiseOnValueUpdated();
        }

        public override HashSet<ISceneOutlinerItem> GetSecondarySelections()
        {
            var retSet = base.GetSecondarySelections();

            // The suit is added whenever it is paired, but gloves and face are added only while
            // they are live. For example, a paired left glove that is not live is not highlighted.
            if (IsBodyDevicePaired)
                retSet.Add(PairedSuit);
            if (IsPairedHandLeftLive)
                retSet.Add(PairedGloveLeft);
            if (IsPairedHandRightLive)
                retSet.Add(PairedGloveRight);
            if (IsPairedFaceLive)
                retSet.Add(PairedFace);
        
            // The coil is reported through whichever glove carries it, and the left glove is
            // checked first. If both gloves report a Coil Pro, only the left glove's coil is
            // added. Nothing is added unless this actor also has AttachedCoil set.
            if (IsCoilProAttached && PairedGloveLeft is { HasAttachedCoilPro: true })
                retSet.Add(PairedGloveLeft.AttachedCoil);
            else if (IsCoilProAttached && PairedGloveRight is { HasAttachedCoilPro: true })
                retSet.Add(PairedGloveRight.AttachedCoil);

            return retSet;
        }
    }
}
