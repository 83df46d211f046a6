/*
 * Drives a diagnostics view of one device's sensors and network health, fed either by a live Wi-Fi
 * device or live action, or by a recorded entity during playback. Live sources are bound through
 * SetLiveDiagnosticsDevice, which subscribes to the device's status updates and sets the
 * device-type flags. Playback sources are bound through SetPlaybackDiagnosticsDevice, which caches
 * the entity's sensor components. RefreshUIValues reads the cached playback sensors while clip
 * isolation mode is on, and otherwise reads the device's Wi-Fi sensor data and network health. It
 * runs every LateUpdate while _runUpdate is set, on each world animator time update during
 * isolation, and on status or debug-visibility changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DeviceLibrary;
using DeviceLibrary.Helpers;
using DeviceLibrary.Interfaces;
using DeviceLibrary.WiFi;
using Entities;
using Entities.Animation.Actions.LiveActions;
using Entities.Animator;
using Entities.Components.LiveInput;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Utilities;
using UnityEngine;
using EntityTypes;
using EntityTypes.LiveInputFrames;
using Jalvorix.Smartsuit.Studio;
using IMCUSensorData = EntityTypes.LiveInputFrames.IMCUSensorData;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
    /// <summary>
    /// Derived panels supply their own sensor entries and decide which entry each sensor's data
    /// maps to.
    /// </summary>
    public abstract class DeviceDiagnosticsEntry : SerializedPropertyBase
    {
        /// <summary>
        /// Pushed to every sensor entry in Awake, before any device is bound.
        /// </summary>
        [SerializeField] protected SensorTooltipPosition _sensorTooltipPosition;
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        protected IStudioMixPanelTrackingManager MixPanelTrackingManager;

        /// <summary>
        /// Its open and close events set and clear _networkHealthTooltipPanel.
        /// </summary>
        [SerializeField] private FloatingPanelHookOnRequest deviceNetworkHealthTooltipHook;
        /// <summary>
        /// The playback source, compared by reference so that binding the same component twice does
        /// nothing.
        /// </summary>
        private BaseLiveInputComponent _playbackLiveInputComponent;
        /// <summary>
        /// Sensors found under the playback entity; RefreshUIValues reads them only while in clip
        /// isolation mode. Null while no playback entity is bound.
        /// </summary>
        private MCUSensorComponent[] _cachedPlaybackDeviceSensors;

        protected IWiFiDevice Device { get; private set; }
        protected BaseLiveAction DeviceLiveAction { get; private set; }
        
        /// <summary>
        /// Last quality value read from the live action's input process rate. It starts at 0, and
        /// the indicator is only pushed when the value changes.
        /// </summary>
        private int _networkHealthPercent;
        /// <summary>
        /// Non-null only between the hook's panel-opened and panel-closed events.
        /// </summary>
        private DeviceLivePerformanceTooltipPanel _networkHealthTooltipPanel;
        /// <summary>
        /// Gates the per-frame refresh. Binding a live source sets it; binding playback, entering
        /// isolation mode and resetting clear it.
        /// </summary>
        private bool _runUpdate;

        /// <summary>
        /// Every subscription made here is removed in OnDestroy.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            StudioUIManager.uiContextManager.IsInClipIsolationMode.onValueChanged += IsInClipIsolationMode_onValueChanged;
            deviceNetworkHealthTooltipHook.onPanelOpened += DeviceNetworkHealthTooltipHook_onPanelOpened;
            deviceNetworkHealthTooltipHook.onPanelClosed += DeviceNetworkHealthTooltipHook_onPanelClosed;
            
            foreach (DeviceSensorEntry sensor in GetSensorEntries())
            {
                sensor.SetSensorTooltipPosition(_sensorTooltipPosition);
            }

            HideFeaturesManager.liveInputDebugInfo.isVisible.onValueChanged += LiveInputDebugInfo_onValueChanged;
        }

        public void LateUpdate()
        {
            if (_runUpdate)
            {
                RefreshUIValues();
            }
        }

        protected virtual void OnDestroy()
        {
            StudioUIManager.uiContextManager.IsInClipIsolationMode.onValueChanged -= IsInClipIsolationMode_onValueChanged;
            deviceNetworkHealthTooltipHook.onPanelOpened -= DeviceNetworkHealthTooltipHook_onPanelOpened;
            deviceNetworkHealthTooltipHook.onPanelClosed -= DeviceNetworkHealthTooltipHook_onPanelClosed;
            HideFeaturesManager.liveInputDebugInfo.isVisible.onValueChanged -= LiveInputDebugInfo_onValueChanged;
        }

        /// <summary>
        /// In isolation mode the per-frame refresh stops and refreshes follow the world animator's
        /// time updates instead. Leaving isolation resumes per-frame refresh only when a Wi-Fi
        /// device is bound, so a live action without a device stays off. One refresh runs
        /// immediately in either case.
        /// </summary>
        private void IsInClipIsolationMode_onValueChanged(object sender, bool isInIsolationMode)
        {
            if (isInIsolationMode)
            {
                _runUpdate = false;
                StudioRuntimeUnity.worldAnimator.Value.onTimeUpdated += Value_onTimeUpdated;
            }
            else
            {
                _runUpdate = Device != null;
                StudioRuntimeUnity.worldAnimator.Value.onTimeUpdated -= Value_onTimeUpdated;
            }
            
            RefreshUIValues();
        }

        private void Value_onTimeUpdated(object sender, TimeUpdateEventArgs e)
        {
            RefreshUIValues();
        }

        /// <summary>
        /// The indicator receives the current percent before it is handed to the panel, so a newly
        /// opened tooltip shows the latest value.
        /// </summary>
        private void DeviceNetworkHealthTooltipHook_onPanelOpened(object sender, FloatingPanel e)
        {
            _networkHealthTooltipPanel = e as DeviceLivePerformanceTooltipPanel;
            _networkHealthPerformanceIndicator.UpdateIndicatorPerformancePercent(_networkHealthPercent);
            _networkHealthTooltipPanel.SetPanelData(_networkHealthPerformanceIndicator);
        }

        private void DeviceNetworkHealthTooltipHook_onPanelClosed(object sender, FloatingPanel e)
        {
            _networkHealthTooltipPanel = null;
        }

        private void LiveInputDebugInfo_onValueChanged(object sender, bool e)
        {
            RefreshUIValues();
        }

        /// <summary>
        /// This handler is attached only to the current Device by SetWifiDevice, so a different
        /// sender throws. Otherwise the names are reread from the device and the UI is refreshed.
        /// </summary>
        private void Device_onDeviceStatusUpdate(object sender, EventArgs e)
        {
            if (!(sender is IWiFiDevice wiFiDevice) || wiFiDevice != Device)
            {
                throw new InvalidOperationException("Sender device does not match current selected device");
            }

            SetLiveDeviceValues(sender as IDevice);
            RefreshUIValues();
        }
        
        protected abstract List<DeviceSensorEntry> GetSensorEntries();
        protected abstract bool TryGetSensorEntry(IMCUSensorData sensor, out DeviceSensorEntry sensorEntry);

        /// <summary>
        /// Rebinding the same action returns early, and null throws. If a Wi-Fi device can be
        /// resolved from the action, it becomes Device. Otherwise Device is cleared, and names and
        /// type then come from the action itself.
        /// </summary>
        public void SetLiveDiagnosticsDevice(BaseLiveAction selectedLiveAction)
        {
            if (DeviceLiveAction == selectedLiveAction)
            {
                return;
            }

            DeviceLiveAction = selectedLiveAction ?? throw new ArgumentNullException(nameof(selectedLiveAction));

            if (InputDeviceUtilities.TryGetDevice(DeviceLiveAction, out IWiFiDevice wifiDevice))
            {
                SetWifiDevice(wifiDevice);
            }
            else
            {
                SetWifiDevice(null);
            }
            SetLiveDiagnosticsDevice();
        }

        /// <summary>
        /// Binds a Wi-Fi device directly and leaves DeviceLiveAction unchanged, so ShowLiveData
        /// still depends on any previously bound action.
        /// </summary>
        public void SetLiveDiagnosticsDevice(IWiFiDevice selectedWifiDevice)
        {
            if (Device == selectedWifiDevice)
            {
                return;
            }

            SetWifiDevice(selectedWifiDevice ?? throw new ArgumentNullException(nameof(selectedWifiDevice)));
            SetLiveDiagnosticsDevice();
        }

        /// <summary>
        /// Moves the status-update subscription from the old device to the new one; passing null
        /// only unsubscribes.
        /// </summary>
        private void SetWifiDevice(IWiFiDevice wifiDevice)
        {
            if (Device != null)
            {
                Device.onDeviceStatusUpdate -= Device_onDeviceStatusUpdate;
            }

            Device = wifiDevice;

            if (Device != null)
            {
                Device.onDeviceStatusUpdate += Device_onDeviceStatusUpdate;
            }
        }

        /// <summary>
        /// Device takes precedence over DeviceLiveAction as the source of names and device type,
        /// and the method throws if both are null. Sensors are seeded only when the device is
        /// service-compatible and has sensor data. ShowLiveData requires a bound action whose data
        /// receiver is live.
        /// </summary>
        private void SetLiveDiagnosticsDevice()
        {
            IInputDevice inputDevice = Device ?? (IInputDevice)DeviceLiveAction ??
                                       throw new NullReferenceException("No non-null live input device defined");
            
            _runUpdate = true;
            SetLiveDeviceValues(inputDevice);
            InputDevices device = inputDevice.GetInputDevice(true);
            IsSmartglove = device.IsSmartglove();
            IsSmartsuit = device.IsSmartsuitPro();
            IsSmartsuitPro2 = device == InputDevices.Smartsuit_Pro_II;
            ShowLiveData = DeviceLiveAction != null && DeviceLiveAction.IsDataReceiverLive();
            
            if (Device != null && Device.IsDeviceServiceCompatible() && Device.SensorWifiData.Sensors != null)
            {
                SetSensors(Device.SensorWifiData.Sensors.ToIMCUSensorData(), device, Device);
            }

            InitializeDevice();
        }

        /// <summary>
        /// Raises the change notification so bound UI picks up the new names.
        /// </summary>
        private void SetLiveDeviceValues(IInputDevice device)
        {
            DeviceTypeName = device.GetInputDeviceDisplayName(false);
            DeviceName = device.GetDisplayName(true);
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Throws on a null entity or on an entity without a BaseLiveInputComponent, and returns
        /// early for an already bound component. Clearing _runUpdate stops LateUpdate refreshes;
        /// the cached sensors are then read only in isolation mode. The device is passed as null to
        /// SetSensors because a recorded entity has no live IDevice.
        /// </summary>
        public void SetPlaybackDiagnosticsDevice(Entity deviceEntity)
        {
            if (deviceEntity == null) { throw new ArgumentNullException(nameof(deviceEntity)); }

            if (!deviceEntity.TryGetComponentWithInterface(out BaseLiveInputComponent baseLiveInputComponent))
            {
                throw new InvalidOperationException($"Could not find a {typeof(BaseLiveInputComponent)} in Entity {deviceEntity.name}");
            }

            if (_playbackLiveInputComponent == baseLiveInputComponent)
            {
                return;
            }
            
            _playbackLiveInputComponent = baseLiveInputComponent;
            _cachedPlaybackDeviceSensors = deviceEntity.GetComponentsInChildren<MCUSensorComponent>();
            _runUpdate = false;

            DeviceTypeName = baseLiveInputComponent.GetInputDeviceDisplayName(false);
            DeviceName = baseLiveInputComponent.GetDisplayName(true);

            ShowLiveData = false;

            SetSensors(_cachedPlaybackDeviceSensors, baseLiveInputComponent.GetInputDevice(true));
            InitializeDevice();
        }
        
        public bool IsSmartglove { get; private set; }
        public bool IsSmartsuit { get; private set; }
        public bool IsSmartsuitPro2 { get; private set; }
        public bool ShowLiveData { get; private set; }

        public string DeviceTypeName { get; private set; }
        public string DeviceName { get; private set; }

        /// <summary>
        /// For example, a quality of 87 gives "87%".
        /// </summary>
        public string NetworkHealthPercentLabel => $"{_networkHealthPercent}%";
        public Color NetworkHealthLabelColor => _networkHealthPerformanceIndicator.contentColor;
        /// <summary>
        /// One indicator instance is shared by the label colour and the tooltip panel, so both show
        /// the same state.
        /// </summary>
        private readonly DevicePerformanceIndicator _networkHealthPerformanceIndicator = new DevicePerformanceIndicator(DevicePerformanceTypes.NetworkHealth);

        /// <summary>
        /// Called at the end of both binding paths. It syncs the indicator with the stored percent
        /// so the colour matches the label.
        /// </summary>
        protected virtual void InitializeDevice()
        {
            _networkHealthPerformanceIndicator.UpdateIndicatorPerformancePercent(_networkHealthPercent);
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Clears every source and flag; SetWifiDevice(null) also removes the status-update
        /// subscription. _networkHealthPercent is not reset, so it keeps its last value.
        /// </summary>
        public virtual void ResetDiagnosticDevice()
        {
            SetWifiDevice(null);
            DeviceLiveAction = null;
            _playbackLiveInputComponent = null;
            _cachedPlaybackDeviceSensors = null;
            _runUpdate = false;
            IsSmartglove = false;
            IsSmartsuit = false;
            IsSmartsuitPro2 = false;
            ShowLiveData = false;
            DeviceTypeName = null;
            DeviceName = null;

            foreach (DeviceSensorEntry sensor in GetSensorEntries())
            {
                sensor.ResetSensor();
            }

            RaiseOnValueChanged();
        }

        /// <summary>
        /// True when any of the three sources (Wi-Fi device, live action or playback component) is
        /// bound.
        /// </summary>
        public bool HasConnectedDevice()
        {
            return Device != null || DeviceLiveAction != null || _playbackLiveInputComponent != null;
        }

        /// <summary>
        /// Outside isolation, sensor data is read only when the device has no definition frame
        /// error, is service-compatible and has non-null sensors. Network health updates only on
        /// that branch. The change notification is raised on every call.
        /// </summary>
        public void RefreshUIValues()
        {
            if (StudioUIManager.uiContextManager.IsInClipIsolationMode.Value)
            {
                if (_cachedPlaybackDeviceSensors != null)
                {
                    UpdateSensorsData(_cachedPlaybackDeviceSensors);
                }
            }
            else
            {
                if (Device != null && !Device.HasDefinitionFrameError && Device.IsDeviceServiceCompatible() && Device.SensorWifiData.Sensors != null)
                {
                    UpdateSensorsData(Device.SensorWifiData.Sensors.ToIMCUSensorData());
                    UpdateDeviceNetworkHealth();
                }
            }
            RaiseOnValueChanged();
        }

        /// <summary>
        /// A null list throws, and sensors with no matching entry are skipped. Each matched entry
        /// gets a fresh SensorData built from the device type and the optional live device.
        /// </summary>
        protected virtual void SetSensors(IMCUSensorData[] sensorsList, InputDevices inputDevice, IDevice device = null)
        {
            if (sensorsList == null) { throw new ArgumentNullException(nameof(sensorsList)); }

            foreach (IMCUSensorData sensorData in sensorsList)
            {
                if (TryGetSensorEntry(sensorData, out DeviceSensorEntry sensorEntry))
                {
                    sensorEntry.SetSensor(new SensorData(inputDevice, sensorData, device), sensorData);
                }
            }
        }

        /// <summary>
        /// Uses the same matching as SetSensors but only updates entries that are already set,
        /// without rebuilding their SensorData.
        /// </summary>
        protected virtual void UpdateSensorsData(IMCUSensorData[] sensorsList)
        {
            if (sensorsList == null) { throw new ArgumentNullException(nameof(sensorsList)); }

            foreach (IMCUSensorData sensorData in sensorsList)
            {
                if (TryGetSensorEntry(sensorData, out DeviceSensorEntry sensorEntry))
                {
                    sensorEntry.UpdateDiagnosticsData(sensorData);
                }
            }
        }

        /// <summary>
        /// Needs a live action. When the quality has not changed it returns before touching the
        /// indicator, the tooltip or the notification. The tooltip is refreshed only while it is
        /// open and visible.
        /// </summary>
        private void UpdateDeviceNetworkHealth()
        {
            if (DeviceLiveAction == null) { return; }
            if (_networkHealthPercent == DeviceLiveAction.inputProcessRate.quality) { return; }

            _networkHealthPercent = DeviceLiveAction.inputProcessRate.quality;
            _networkHealthPerformanceIndicator.UpdateIndicatorPerformancePercent(_networkHealthPercent);
            
            if (_networkHealthTooltipPanel?.IsVisible ?? false)
            {
                _networkHealthTooltipPanel.SetPanelData(_networkHealthPerformanceIndicator);
            }
            
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Candidates are tried in order: a compatible device with at least one sensor, then the
        /// live action, then a playback component with at least one cached sensor. A device without
        /// sensors therefore falls back to the action, and with no candidate the result is false.
        /// </summary>
        public bool HasDiagnosticsData()
        {
            IInputDevice inputDevice = null;
            
            if (Device != null && Device.IsDeviceServiceCompatible() && Device.SensorWifiData.Sensors?.Count() > 0) { inputDevice = Device; }
            else if (DeviceLiveAction != null) { inputDevice = DeviceLiveAction; }
            else if (_playbackLiveInputComponent != null && _cachedPlaybackDeviceSensors?.Count() > 0) { inputDevice = _playbackLiveInputComponent; }

            if (inputDevice == null) { return false; }

            return DeviceLibraryHelper.HasDeviceDiagnostics(inputDevice);
        }

        /// <summary>
        /// The tooltip opens only while live data is shown; closing it is unconditional.
        /// </summary>
        public void OpenNetworkHealthTooltip()
        {
            if (ShowLiveData)
            {
                deviceNetworkHealthTooltipHook.GrabControl();
            }
        }

        public void CloseNetworkHealthTooltip()
        {
            deviceNetworkHealthTooltipHook.ClosePanel();
        }
    }
}
