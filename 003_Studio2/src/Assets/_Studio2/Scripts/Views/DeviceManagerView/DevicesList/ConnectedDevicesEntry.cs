/*
 * Presents one connected device as a selectable list entry. The device's status updates are passed
 * on as value changes so the row refreshes, and a selection request becomes an onDeviceSelected
 * event. The subscription to the device is made in OnEntryStart and removed in OnEntryDestroyed,
 * so value must be set before the entry starts.
 */
using System;
using DeviceLibrary.Interfaces;
using Entities.Abstractions.Remote;
using Studio2.Scripts.Models;
using Studio2.Scripts.UI;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.DeviceManagerView.DevicesList
{
    public class ConnectedDevicesEntry : SelectedListDataViewEntryWithProperty<IDevice>
    {
        public event EventHandler<IDevice> onDeviceSelected;
    
        public override string displayName => InputDeviceUtilities.GetDisplayName(value, true);
        
        protected override void OnEntryStart()
        {
            base.OnEntryStart();
            value.onDeviceStatusUpdate += Value_onDeviceStatusUpdate;
        }

        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();
            value.onDeviceStatusUpdate -= Value_onDeviceStatusUpdate;
        }

        private void Value_onDeviceStatusUpdate(object sender, EventArgs e)
        {
            // Status updates carry no data. The entry only reports a change so that bound views
            // re-read the computed properties below.
            RaiseOnValueChanged();
        }

        public override void RequestSelect()
        {
            // Base RequestSelect is not called. The owning manager listens to this event and opens
            // the device panel.
            onDeviceSelected?.Invoke(this, value);
        }

        public bool IsDeviceLoading => value.IsInitializing;
        /// <summary>
        /// A device that is still initializing cannot be clicked.
        /// </summary>
        public bool IsInteractable => !IsDeviceLoading;
        public bool HasError => value.HasError;
        /// <summary>
        /// The status line shows while the device is loading, on error, or when the utility reports
        /// newer firmware for this device.
        /// </summary>
        public bool ShowStatusMessage => IsDeviceLoading || HasError || InputDeviceUtilities.HasNewFirmware(value);
        public string DeviceStatus => InputDeviceUtilities.GetStatusMessage(value);
        public Sprite DeviceTypeSprite => InputDeviceUtilities.GetInputDeviceTypeIcon(value, SpriteSizes.LARGE);
        public Sprite DeviceConnectionTypeIcon => InputDeviceUtilities.GetDeviceConnectionTypeIcon(value);
        public Color StatusTextColor => InputDeviceUtilities.GetDeviceStatusColor(value);
        public Color DeviceConnectionTypeColor => InputDeviceUtilities.GetDeviceConnectionTypeIconColor(value);
    }
}
