/*
 * Common base for device entries in the outliner. The constructor derives the device type, icon
 * and diagnostics flag once from the InputDevices value. SetIsLive updates the live flag, which
 * UIActor reads to decide which paired devices to highlight.
 */
using System;
using DeviceLibrary;
using DeviceLibrary.Helpers;
using EntityTypes.Enums;
using Studio2.Scripts.Utilities;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public abstract class UIInputDeviceBase : BaseSceneOutlinerItem
    {
        public InputDevices InputDevice { get; }
        public InputDeviceTypes DeviceType { get; protected set; }
        public bool HasDiagnostics { get; }
        /// <summary>
        /// Overrides the base icon with its own backing field, so the device-specific icon assigned
        /// in this constructor is the one returned.
        /// </summary>
        public override Sprite Icon { get; }
        public bool IsLive { get; protected set; }

        public UIInputDeviceBase(string name, Guid guid, SceneElementType type, InputDevices inputDevice) : base(name, guid, type)
        {
            InputDevice = inputDevice;
            DeviceType = DeviceLibraryHelper.GetInputDeviceType(InputDevice);
            Icon = InputDeviceUtilities.GetInputDeviceIcon(InputDevice, SpriteSizes.SMALL);
            HasDiagnostics = DeviceLibraryHelper.HasDeviceDiagnostics(InputDevice);
        }
        
        public void SetIsLive(bool isLive)
        {
            IsLive = isLive;
            RaiseOnValueUpdated();
        }

        public override string GetInfoText()
        {
            return null;
        }
    }
}
