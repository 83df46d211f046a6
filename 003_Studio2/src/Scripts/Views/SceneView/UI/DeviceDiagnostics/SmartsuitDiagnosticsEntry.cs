/*
 * Diagnostics entry for a suit device. Besides the per-sensor entries it shows a CPU solver health
 * percentage with a tooltip, and a boost mode switch with the matching frame-rate text. Each
 * SetSensors and UpdateSensorsData call also reads the solver rate quality from the live action
 * and pushes changes to the indicator, the open tooltip and the bound UI. The tooltip hook's open
 * and close events keep _cpuSolverTooltipPanel pointing at the visible tooltip. ToggleBoostMode
 * sets a flag that also disables the switch while the request is pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Studio2.Scripts.Utilities;
using DeviceLibrary;
using DeviceLibrary.Helpers;
using DeviceLibrary.Interfaces;
using Entities.Animation.Actions;
using Entities.JalvorixCaptureTools.SensorHub.SmartsuitPro;
using EntityTypes.LiveInputFrames;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.UI.MessageBox;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
    public class SmartsuitDiagnosticsEntry : DeviceDiagnosticsEntry
    {
        private const string NO_BOOST_MODE_FPS_TEXT = "100 fps";
        private const string BOOST_MODE_FPS_TEXT = "200 fps";
        [SerializeField] private SerializedDictionary<SmartsuitMCUSensorType, DeviceSensorEntry> sensors
            = new SerializedDictionary<SmartsuitMCUSensorType, DeviceSensorEntry>();
        [SerializeField] private Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels.FloatingPanelHookOnRequest cpuSolverTooltipHook;
        [SerializeField] private DeviceSensorEntry leftHandSensor;
        [SerializeField] private DeviceSensorEntry rightHandSensor;

        /// <summary>
        /// False for devices that are not ISmartsuitProDevice, since _sspDevice is then null.
        /// </summary>
        private bool _isGloveReadySuit => _sspDevice != null && _sspDevice.IsGloveReadySuit;
        private DeviceLibrary.Interfaces.ISmartsuitProDevice _sspDevice => Device as ISmartsuitProDevice;
        private readonly DevicePerformanceIndicator _cpuSolverPerformanceIndicator = new DevicePerformanceIndicator(DevicePerformanceTypes.CpuSolver);

        /// <summary>
        /// Last solver quality seen; starts at 0 and is replaced only when a different value
        /// arrives.
        /// </summary>
        private int _cpuSolverHealthPercent = 0;
        private bool _isBoostModeBeingToggled = false;
        private DeviceLivePerformanceTooltipPanel _cpuSolverTooltipPanel;

        protected override void Awake()
        {
            base.Awake();

            // Subscribed in Awake and removed in OnDestroy, so a destroyed entry stops receiving
            // tooltip events.
            cpuSolverTooltipHook.onPanelOpened += CpuSolverTooltipHook_onPanelOpened;
            cpuSolverTooltipHook.onPanelClosed += CpuSolverTooltipHook_onPanelClosed;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            cpuSolverTooltipHook.onPanelOpened -= CpuSolverTooltipHook_onPanelOpened;
            cpuSolverTooltipHook.onPanelClosed -= CpuSolverTooltipHook_onPanelClosed;
        }

        private void CpuSolverTooltipHook_onPanelOpened(object sender, FloatingPanel e)
        {
            _cpuSolverTooltipPanel = e as DeviceLivePerformanceTooltipPanel;
            // Refreshes the indicator from the cached percent before handing it over. A newly
            // opened tooltip therefore shows the latest value even if no update arrived while it
            // was closed.
            _cpuSolverPerformanceIndicator.UpdateIndicatorPerformancePercent(_cpuSolverHealthPercent);
            _cpuSolverTooltipPanel.SetPanelData(_cpuSolverPerformanceIndicator);
        }

        private void CpuSolverTooltipHook_onPanelClosed(object sender, FloatingPanel e)
        {
            // Dropping the reference stops UpdateDeviceCpuSolverHealth from pushing data to a
            // closed tooltip.
            _cpuSolverTooltipPanel = null;
        }

        protected override List<DeviceSensorEntry> GetSensorEntries()
        {
            return sensors.Values.ToList();
        }

        protected override void InitializeDevice()
        {
            base.InitializeDevice();

            // Initialize sensors visibility
            leftHandSensor.gameObject.SetActive(!_isGloveReadySuit);
            rightHandSensor.gameObject.SetActive(!_isGloveReadySuit);
            // Initialize device CPU solver performance percentage
            _cpuSolverPerformanceIndicator.UpdateIndicatorPerformancePercent(_cpuSolverHealthPercent);
        }

        protected override void SetSensors(IMCUSensorData[] sensorsList, InputDevices inputDevice, IDevice device = null)
        {
            base.SetSensors(sensorsList, inputDevice, device);
            UpdateDeviceCpuSolverHealth();
        }
        
        protected override void UpdateSensorsData(IMCUSensorData[] sensorsList)
        {
            base.UpdateSensorsData(sensorsList);
            UpdateDeviceCpuSolverHealth();
        }

        protected override bool TryGetSensorEntry(IMCUSensorData sensor, out DeviceSensorEntry sensorEntry)
        {
            return sensors.TryGetValue(DeviceLibraryHelper.GetSmartsuitSensorName(sensor), out sensorEntry);
        }

        private void UpdateDeviceCpuSolverHealth()
        {
            // Only SmartsuitProLiveAction carries a solver rate; any other live action leaves the
            // percent unchanged.
            if (!(DeviceLiveAction is SmartsuitProLiveAction smartsuitProLiveAction)) return;
            var solverRateQuality = smartsuitProLiveAction.solverRate.quality;
            // Unchanged quality returns early, so the UI refreshes only on a real change. A cached
            // 80 with a new 80 does nothing, while a new 75 updates the indicator, the visible
            // tooltip and the label.
            if (_cpuSolverHealthPercent == solverRateQuality) return;

            _cpuSolverHealthPercent = solverRateQuality;
            _cpuSolverPerformanceIndicator.UpdateIndicatorPerformancePercent(_cpuSolverHealthPercent);
            if (_cpuSolverTooltipPanel?.IsVisible == true) 
                _cpuSolverTooltipPanel.SetPanelData(_cpuSolverPerformanceIndicator);
            RaiseOnValueChanged();
        }

        private void IsBoostModeBeingToggled(bool beingToggled)
        {
            _isBoostModeBeingToggled = beingToggled;
            RaiseOnValueChanged();
        }

        #region Outside data accessors

        public bool HasDeviceBoostMode => _sspDevice?.SupportsBoostMode ?? false;
        public bool IsBoostModeEnabled => _sspDevice?.IsBoostModeEnabled ?? false;

        /// <summary>
        /// Disabled while the UI context blocks actions and while a toggle request is still
        /// running, which stops a second click from sending another request.
        /// </summary>
        public bool IsBoostModeToggleable => !StudioUIManager.uiContextManager.BlockActionInStates(false, false, false, false, false) && !_isBoostModeBeingToggled;

        /// <summary>
        /// There are only two texts: boost enabled reads 200 fps, otherwise 100 fps, including when
        /// there is no suit device.
        /// </summary>
        public string DeviceFpsCount => IsBoostModeEnabled ? BOOST_MODE_FPS_TEXT : NO_BOOST_MODE_FPS_TEXT;

        /// <summary>
        /// Example: a percent of 85 becomes the label "85%".
        /// </summary>
        public string CpuSolverHealthPercentLabel => string.Format("{0}%", _cpuSolverHealthPercent);
        public Color CpuSolverHealthLabelColor => _cpuSolverPerformanceIndicator.contentColor;

        #endregion

        #region Outside commands

        /// <summary>
        /// This is async void, so failures cannot reach the caller and are shown in an error popup
        /// here. ErrorCodeException is caught first so its own code is used instead of the generic
        /// boost mode code.
        /// </summary>
        public async void ToggleBoostMode()
        {
            try
            {
                IsBoostModeBeingToggled(true);
                // Requests the opposite of the boost state the device currently reports.
                await InputDeviceUtilities.SetBoostMode(_sspDevice, !IsBoostModeEnabled, MixPanelTrackingManager);
            }
            catch (ErrorCodeException ec)
            {
                ErrorPopupPanel.ShowMessage(ec, transform);
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_BOOST_MODE_TOGGLED_FAILED, e, transform);
            }
            finally
            {
                // Runs after success or failure alike, re-enabling the switch.
                IsBoostModeBeingToggled(false);
            }
        }
        
        public void OpenCpuSolverTooltip()
        {
            // The tooltip opens only while ShowLiveData is true.
            if (!ShowLiveData) return;
            cpuSolverTooltipHook.GrabControl();
        }
        
        public void CloseCpuSolverTooltip()
        {
            cpuSolverTooltipHook.ClosePanel();
        }

        #endregion
    }
}
