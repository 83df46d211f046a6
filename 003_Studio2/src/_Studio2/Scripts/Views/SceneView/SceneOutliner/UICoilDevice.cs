/*
 * Holds the outliner-side state of a coil input device: coil and capture-space visibility,
 * inversion, a custom floor height with its on/off flag, and the live inputs it affects. Each
 * setter stores one value and raises the base value-updated notification. When the device is
 * selected, the live inputs in AffectedInputDevices and their paired actors are added to the
 * secondary selection. The element type and input device kind are fixed to CoilPro by the
 * constructor.
 */
using System;
using System.Collections.Generic;
using DeviceLibrary;
using EntityTypes.Enums;
using Studio2.Scripts.Utilities;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class UICoilDevice : UIInputDeviceBase, IHasTransformHandles
    {
        public bool IsVisible { get; private set; }
        public bool IsCaptureSpaceVisible { get; private set; }
        public bool IsInverted { get; private set; }
        public float HeightFromFloor { get; private set; }
        /// <summary>
        /// HeightFromFloor and UsesCustomHeight are set independently, so setting a height does not
        /// switch the flag on.
        /// </summary>
        public bool UsesCustomHeight { get; private set; }

        /// <summary>
        /// Filled by other code; this class only reads it when building secondary selections.
        /// </summary>
        public List<UILiveInput> AffectedInputDevices { get; } = new List<UILiveInput>();
        public UITransform Transform { get; private set; } = new UITransform();

        public UICoilDevice(string name, Guid guid) : base(name, guid, SceneElementType.CoilPro,
            InputDevices.CoilPro)
        {
        }

        public void SetIsCoilVisible(bool isVisible)
        {
            IsVisible = isVisible;
            RaiseOnValueUpdated();
        }

        public void SetUsesCustomHeight(bool state)
        {
            UsesCustomHeight = state;
            RaiseOnValueUpdated();
        }

        public void SetIsCoilCaptureSpaceVisible(bool isVisible)
        {
            IsCaptureSpaceVisible = isVisible;
            RaiseOnValueUpdated();
        }

        public void SetIsInverted(bool isInverted)
        {
            IsInverted = isInverted;
            RaiseOnValueUpdated();
        }

        public void SetCustomHeight(float height)
        {
            HeightFromFloor = height;
            RaiseOnValueUpdated();
        }

        public override HashSet<ISceneOutlinerItem> GetSecondarySelections()
        {
            // Starts from the base set, then adds each affected live input and, where one is
            // paired, its actor. Because the result is a HashSet, two inputs paired to the same
            // actor add that actor once.
            var returnSet = base.GetSecondarySelections();

            foreach (var liveInput in AffectedInputDevices)
            {
                returnSet.Add(liveInput);
                if(liveInput.HasPairedActor) returnSet.Add(liveInput.PairedActor);
            }

            return returnSet;
        }
    }
}
