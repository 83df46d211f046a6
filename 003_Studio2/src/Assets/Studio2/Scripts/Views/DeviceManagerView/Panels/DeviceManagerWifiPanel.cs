/*
 * Backs a device manager panel for setting up a USB-connected device's Wi-Fi: it scans for
 * networks, fills fields from either the device's stored network configuration or a chosen scan
 * result, validates them, and writes them back to the device. Dropdown events and public setters
 * all route into private setters. Each setter stores the typed value and its display string, then
 * calls ValidateValuesAndRaise, which recomputes the apply flag and connection status and notifies
 * the view through RaiseOnValueChanged. SetWifiNetwork wipes every other field first, so callers
 * must set the network name before the other fields. Scans and writes run through Task.Run with
 * 30-second timeouts, and failures are wrapped in ErrorCodeException for popups.
 */
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.LiveProductionMetrics;
using Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Models.Sources;
using Assets.Studio2.Scripts.UI;
using Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown;
using DeviceLibrary;
using DeviceLibrary.Exceptions;
using DeviceLibrary.Helpers;
using DeviceLibrary.Interfaces;
using DeviceLibrary.Models;
using Entities.Abstractions.Generics;
using Entities.Connection;
using Entities.Extensions;
using Entities.Helper.CalcellationTokens;
using Entities.Persistence.Notifications;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.DeviceManagerView.Panels
{
    public class DeviceManagerWifiPanel : DeviceManagerBasePanel
    {
        /// <summary>
        /// Given in seconds and multiplied by 1000 where the cancellation source is built, so scans
        /// time out after 30000 ms.
        /// </summary>
        private const int SCAN_NETWORKS_TIMEOUT_SEC = 30;
        private const int APPLY_SETTINGS_TIMEOUT_SEC = 30;
        /// <summary>
        /// Appended as the last dropdown option. Selecting it switches the panel to a free-text
        /// network name, held in CustomWifiNetwork, and that name is sent when applying.
        /// </summary>
        private const string CUSTOM_NETWORK_NAME = "Other...";

        [Header("Basic configuration")]
        [SerializeField]
        private GenericDropdownField wifiNetworkDropdown;

        [SerializeField]
        private GenericDropdownField receiverIpDropdown;

        [Header("Advanced settings")]
        [SerializeField]
        private GenericDropdownField securityTypeDropdown;

        [SerializeField]
        private GenericDropdownField frequencyBandDropdown;

        [Header("Help")]
        [SerializeField, HideInInspector]
        private HelpLink errorInfoUrl;

        /// <summary>
        /// Filled by ResetLocalIpAddreses with the machine's IPv4 addresses. It feeds the receiver
        /// IP dropdown and decides the receiver IP text colour.
        /// </summary>
        private readonly EventList<GenericDropdownOption> _localIPAddresses = new EventList<GenericDropdownOption>();
        /// <summary>
        /// Built once from every SecurityType description. SetSecurityType(string) maps the chosen
        /// name back to the enum.
        /// </summary>
        private readonly EventList<GenericDropdownOption> _wifiSecurityTypes = GetSecurityTypes();
        private readonly EventList<GenericDropdownOption> _wifiBandTypes = GetWifiBandTypes();

        /// <summary>
        /// Scan entry matched to the last picked dropdown option by its ToString text.
        /// </summary>
        private WifiScanData _selectedDeviceWifiScanData;
        /// <summary>
        /// Numeric port actually sent to the device. SelectedReceiverPort is only its display
        /// string.
        /// </summary>
        private int _selectedReceiverPort;
        private RsiBand _selectedFrequencyBand;
        private SecurityType _selectedSecurityType;
        private DhcpMode _selectedDHCPMode;
        /// <summary>
        /// Result of the most recent ValidateValuesAndRaise. It is combined with the scan flag in
        /// CanApplyWifiSettings.
        /// </summary>
        private bool _areWifiSettingsValid;
        /// <summary>
        /// Set as soon as a scan starts, even if that scan later fails, so only the first dropdown
        /// open scans automatically. ResetPanel clears it.
        /// </summary>
        private bool _hasScannedForWifiNetworksOnce;

        private DeviceWifiConnectionStates _wifiConnectionStatus;

        /// <summary>
        /// Exposes the connection state enum as its integer value.
        /// </summary>
        public int DeviceMessageInt => (int)_wifiConnectionStatus;
        /// <summary>
        /// False when no USB device is selected, because the null-conditional falls back to false.
        /// </summary>
        public override bool HasValidDevice => SelectedUSBDevice?.CanConfigureNetwork ?? false;
        public string SelectedWifiNetwork { get; private set; }
        public string CustomWifiNetwork { get; private set; }
        public string SelectedWifiPassword { get; private set; }
        public string SelectedReceiverIP { get; private set; }
        public string SelectedReceiverPort { get; private set; }
        public string SelectedFrequencyBand { get; private set; }
        public string SelectedSecurityType { get; private set; }
        public string SelectedDhcpMode { get; private set; }
        public string SelectedDeviceIP { get; private set; }
        public string SelectedGatewayIP { get; private set; }
        public bool IsScanningForNetworks { get; private set; }
        /// <summary>
        /// Applying is blocked during a scan as well as when validation failed.
        /// </summary>
        public bool CanApplyWifiSettings => _areWifiSettingsValid && !IsScanningForNetworks;
        public bool ShowSearchIcon => !IsScanningForNetworks;
        public bool IsAdvancedSettingsExpanded { get; private set; }
        public bool ΙsSecurityTypeOpen { get; private set; }
        public bool IsAutoDHCPMode { get; private set; }
        public bool IsCustomNetworkNameSelected { get; private set; }
        /// <summary>
        /// Sensor hub listen port from Studio settings. It is the default receiver port and the
        /// reference for the reset button and port colour.
        /// </summary>
        private int _studioReceiverPortValue => StudioRuntimeUnity.playerPrefs.studioSettingsOptions.sensorHubListenPort.Value;
        /// <summary>
        /// True when the selected network is the "Other..." entry. Used when applying to pick
        /// CustomWifiNetwork over SelectedWifiNetwork.
        /// </summary>
        private bool _customNetworkNameSelected => SelectedWifiNetwork == CUSTOM_NETWORK_NAME;
        public bool ShowReceiverPortResetButton => _selectedReceiverPort != _studioReceiverPortValue;
        public Color ReceiverIpTextColor { get; private set; }
        public Color ReceiverPortTextColor { get; private set; }

        /// <summary>
        /// Wires the four dropdowns' open and select events. It also restores the advanced
        /// section's expanded state from player prefs, defaulting to collapsed.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            wifiNetworkDropdown.onDropdownOpenRequest += WifiNetworkDropdown_onDropdownOpenRequest;
            wifiNetworkDropdown.onDropdownOptionSelected += WifiNetworkDropdown_onDropdownOptionSelected;
            receiverIpDropdown.onDropdownOpenRequest += ReceiverIpDropdown_onDropdownOpenRequest;
            receiverIpDropdown.onDropdownOptionSelected += ReceiverIpDropdown_onDropdownOptionSelected;
            securityTypeDropdown.onDropdownOpenRequest += SecurityTypeDropdown_onDropdownOpenRequest;
            securityTypeDropdown.onDropdownOptionSelected += SecurityTypeDropdown_onDropdownOptionSelected;
            frequencyBandDropdown.onDropdownOpenRequest += FrequencyBandDropdown_onDropdownOpenRequest;
            frequencyBandDropdown.onDropdownOptionSelected += FrequencyBandDropdown_onDropdownOptionSelected;
            IsAdvancedSettingsExpanded = StudioRuntimeUnity.playerPrefs.GetCollapsibleSectionState(CollapsibleSections.DEVICE_MANAGER_WIFI_ADVANCED_SETTINGS, false);
        }

        /// <summary>
        /// Removes exactly the handlers added in Awake.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            wifiNetworkDropdown.onDropdownOpenRequest -= WifiNetworkDropdown_onDropdownOpenRequest;
            wifiNetworkDropdown.onDropdownOptionSelected -= WifiNetworkDropdown_onDropdownOptionSelected;
            receiverIpDropdown.onDropdownOpenRequest -= ReceiverIpDropdown_onDropdownOpenRequest;
            receiverIpDropdown.onDropdownOptionSelected -= ReceiverIpDropdown_onDropdownOptionSelected;
            securityTypeDropdown.onDropdownOpenRequest -= SecurityTypeDropdown_onDropdownOpenRequest;
            securityTypeDropdown.onDropdownOptionSelected -= SecurityTypeDropdown_onDropdownOptionSelected;
            frequencyBandDropdown.onDropdownOpenRequest -= FrequencyBandDropdown_onDropdownOpenRequest;
            frequencyBandDropdown.onDropdownOptionSelected -= FrequencyBandDropdown_onDropdownOptionSelected;
        }


        #region DROPDOWNS
        /// <summary>
        /// The first open triggers a scan and then reopens the dropdown on the main thread once
        /// results exist. Later opens only rebuild the option list from the last scan. Opens during
        /// a scan are ignored.
        /// </summary>
        private async void WifiNetworkDropdown_onDropdownOpenRequest(object sender, EventArgs e)
        {
            if (IsScanningForNetworks)
            {
                return;
            }

            if (!_hasScannedForWifiNetworksOnce)
            {
                try
                {
                    await ScanWifiNetworksAsync();
                    // Opening is marshalled to the main thread because the scan continuation may
                    // resume elsewhere.
                    AsyncThread.RunOnMainThread(() => wifiNetworkDropdown.RequestOpenDropdown());
                }
                catch (ErrorCodeException ecEx)
                {
                    ErrorPopupPanel.ShowMessage(ecEx, transform);
                }
                catch (Exception ex)
                {
                    ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_WIFI_NETWORKS_SCAN_FAILED, ex, transform);
                }
            }
            else
            {
                // The list includes the "Other..." entry, so the empty-list message shows only if
                // the dropdown itself treats that case specially.
                AsyncThread.RunOnMainThread(() => wifiNetworkDropdown.InitializeDropdown(GetWifiNetworksList(), SelectedWifiNetwork, "No networks found - try to scan again"));
            }
        }

        /// <summary>
        /// Choosing "Other..." resets the fields and stops there. Any other name is looked up in
        /// the device's scan results by its display text, and the fields are filled from that
        /// match.
        /// </summary>
        private void WifiNetworkDropdown_onDropdownOptionSelected(object sender, GenericDropdownOption networkName)
        {
            if (networkName.Name == CUSTOM_NETWORK_NAME)
            {
                SetCustomWifiNetworkSelected(true);
                return;
            }

            try
            {
                SetCustomWifiNetworkSelected(false);
                // Options were created with $"{scanData}", which uses the same ToString, so names
                // match back to their scan entries.
                _selectedDeviceWifiScanData = SelectedUSBDevice.ScannedWifiNetworks.Find(x => x.ToString() == networkName.Name);
                UpdateWifiFields(_selectedDeviceWifiScanData);
            }
            catch (ErrorCodeException ecEx)
            {
                ErrorPopupPanel.ShowMessage(ecEx, transform);
            }
            catch (Exception ex)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_WIFI_FILL_NETWORK_INFO_FAILED, ex, transform);
            }
        }

        /// <summary>
        /// Rebuilt on each open so it reflects the latest local address list.
        /// </summary>
        private void ReceiverIpDropdown_onDropdownOpenRequest(object sender, EventArgs e)
        {
            receiverIpDropdown.InitializeDropdown(_localIPAddresses, SelectedReceiverIP);
        }

        private void ReceiverIpDropdown_onDropdownOptionSelected(object sender, GenericDropdownOption selectedIp)
        {
            SetReceiverIp(selectedIp.Name);
        }

        private void FrequencyBandDropdown_onDropdownOpenRequest(object sender, EventArgs e)
        {
            frequencyBandDropdown.InitializeDropdown(_wifiBandTypes, SelectedFrequencyBand);
        }

        private void FrequencyBandDropdown_onDropdownOptionSelected(object sender, GenericDropdownOption frequencyBand)
        {
            SetFrequencyBand(frequencyBand.Name);
        }

        private void SecurityTypeDropdown_onDropdownOpenRequest(object sender, EventArgs e)
        {
            securityTypeDropdown.InitializeDropdown(_wifiSecurityTypes, SelectedSecurityType);
        }

        private void SecurityTypeDropdown_onDropdownOptionSelected(object sender, GenericDropdownOption securityType)
        {
            SetSecurityType(securityType.Name);
        }
        #endregion

        /// <summary>
        /// Loads the newly selected device's stored configuration right after the base class
        /// records the device.
        /// </summary>
        public override void SetSelectedDevice(IUSBDevice usbDevice, IWiFiDevice wifiDevice)
        {
            base.SetSelectedDevice(usbDevice, wifiDevice);
            FillDevicesStoredInfo();
        }

        /// <summary>
        /// Clears the custom-name and scan flags and the once-scanned marker before resetting
        /// inputs, so the next dropdown open scans again.
        /// </summary>
        public override void ResetPanel()
        {
            base.ResetPanel();
            IsCustomNetworkNameSelected = false;
            IsScanningForNetworks = false;
            _hasScannedForWifiNetworksOnce = false;
            ResetAllInputFields();
        }

        /// <summary>
        /// The order of checks decides which state wins. A Smartglove device on the full 2.4 GHz
        /// band always gets the warning first. Otherwise, a device the base reports as a Wi-Fi
        /// device counts as connected and visible. Otherwise, only a successful apply gives
        /// Connected_NotShowingInStudio.
        /// </summary>
        private void UpdateDeviceWifiConnectionStatus(bool wifiSettingsApplied = false)
        {
            if (SelectedUSBDevice is ISmartgloveDevice && _selectedFrequencyBand == RsiBand.FullBand24GHz)
            {
                _wifiConnectionStatus = DeviceWifiConnectionStates.Smartgloves24ghzWarning;
            }
            else if (IsWifiDevice)
            {
                _wifiConnectionStatus = DeviceWifiConnectionStates.Connected_ShowingInStudio;
            }
            else
            {
                // Only ApplyWifiSettingsAsync passes true. Every later validation call passes the
                // default false, so a non-Wi-Fi device drops back to NotConnected on the next
                // field edit.
                _wifiConnectionStatus = wifiSettingsApplied ? DeviceWifiConnectionStates.Connected_NotShowingInStudio : DeviceWifiConnectionStates.NotConnected;
            }

            RaiseOnValueChanged();
        }

        private EventList<GenericDropdownOption> GetWifiNetworksList()
        {
            // Options follow scan order, with "Other..." added last by the collection initializer.
            EventList<GenericDropdownOption> list = new EventList<GenericDropdownOption>(
                SelectedUSBDevice.ScannedWifiNetworks.Select(scanData => new GenericDropdownOption($"{scanData}"))
            )
            {
                new GenericDropdownOption(CUSTOM_NETWORK_NAME)
            };
            return list;
        }

        private void SetIsScanningForNetworks(bool isScanning)
        {
            IsScanningForNetworks = isScanning;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Requires a selected device and no scan in progress. Both checks throw before the try, so
        /// the flags and status stay untouched in that case. Device errors are logged by type and
        /// rethrown as ErrorCodeException with the scan-failed code.
        /// </summary>
        private async Task ScanWifiNetworksAsync()
        {
            if (SelectedUSBDevice == null)
            {
                throw new NullReferenceException($"{GetType().Name} SelectedUSBDevice has not been set");
            }

            if (IsScanningForNetworks)
            {
                throw new InvalidOperationException("Cannot scan for wifi networks - another scan is already ongoing");
            }

            using CancellationTokenSource source = CancellationHelper.GetSourceWithTimeout(SCAN_NETWORKS_TIMEOUT_SEC * 1000);
            try
            {
                SetUSBCommandStatus("Scanning for Wi-Fi networks");
                // Setting the flag raises a change, which hides the search icon and disables Apply
                // until the finally block clears it.
                SetIsScanningForNetworks(true);
                if (!_hasScannedForWifiNetworksOnce)
                {
                    _hasScannedForWifiNetworksOnce = true;
                }

                // The device call runs on the thread pool so the Unity main thread is not blocked
                // during the scan.
                await Task.Run(async () =>
                {
                    await SelectedUSBDevice.ScanForWifiNetworks(source.Token);
                });
            }
            catch (Exception ex)
            {
                switch (ex)
                {
                    case USBCommandException usbEx:
                        // Translates the device's result code into readable error info for the log
                        // entry.
                        USBCommandErrorInfo errorInfo = USBErrorCodes.GetErrorInfo(usbEx.resultCode, usbEx.errorCodeType);
                        Logger.Error(usbEx, errorInfo.ToString(), SelectedUSBDevice.GetLogInfo());
                        break;
                    case TimeoutException timeoutEx:
                        Logger.Error(timeoutEx, "Scan wifi networks timed out for device: {Device}", SelectedUSBDevice.GetLogInfo());
                        break;
                    default:
                        Logger.Error(ex, "Scan wifi networks failed for device: {Device}", SelectedUSBDevice.GetLogInfo());
                        break;
                }
                throw new ErrorCodeException(ErrorCode.DEVICE_WIFI_NETWORKS_SCAN_FAILED, ex);
            }
            finally
            {
                // Runs on success and failure alike, so the panel never stays stuck in the
                // scanning state.
                SetIsScanningForNetworks(false);
                SetUSBCommandStatus(null);
            }
        }

        /// <summary>
        /// Selecting custom goes through SetWifiNetwork, which resets every field. Deselecting only
        /// clears the flag and leaves the current values alone.
        /// </summary>
        private void SetCustomWifiNetworkSelected(bool isCustomNetworkSelected)
        {
            IsCustomNetworkNameSelected = isCustomNetworkSelected;
            if (isCustomNetworkSelected)
            {
                SetWifiNetwork(CUSTOM_NETWORK_NAME);
            }
            ValidateValuesAndRaise();
        }

        /// <summary>
        /// If the chosen SSID is already stored on the device, the stored configuration is
        /// reloaded, including password, IPs and DHCP mode. For any other SSID, only the name,
        /// security and band come from the scan entry.
        /// </summary>
        private void UpdateWifiFields(WifiScanData wifiData)
        {
            if (wifiData.GetSSID() == SelectedUSBDevice?.NetworkConfiguration.ssid)
            {
                FillDevicesStoredInfo();
            }
            else
            {
                FillFieldsFromWifiData(wifiData);
            }
        }

        private void FillFieldsFromWifiData(WifiScanData wifiData)
        {
            // Must come first, because SetWifiNetwork resets security and band to defaults before
            // they are set from the scan data.
            SetWifiNetwork(wifiData.GetSSID());
            SetSecurityType(wifiData.GetSecurityType());
            SetFrequencyBand(wifiData.GetChannelBand());
        }

        /// <summary>
        /// Checks run in order and stop at the first failure. The custom name must be non-blank
        /// when "Other..." is chosen. Otherwise the network name must be non-blank. Then the
        /// receiver IP must be valid and the port in range. A password is required unless security
        /// is Open. Static DHCP also needs a valid gateway and device IP.
        /// </summary>
        private void ValidateValuesAndRaise()
        {
            _areWifiSettingsValid = true;
            if (SelectedWifiNetwork == CUSTOM_NETWORK_NAME && string.IsNullOrWhiteSpace(CustomWifiNetwork))
            {
                _areWifiSettingsValid = false;
            }
            else if (string.IsNullOrWhiteSpace(SelectedWifiNetwork))
            {
                _areWifiSettingsValid = false;
            }
            else if (!IsValidIp(SelectedReceiverIP))
            {
                _areWifiSettingsValid = false;
            }
            else if (!WiFiHelper.IsInValidPortRange(_selectedReceiverPort))
            {
                _areWifiSettingsValid = false;
            }
            else if (_selectedSecurityType != SecurityType.Open && string.IsNullOrWhiteSpace(SelectedWifiPassword))
            {
                _areWifiSettingsValid = false;
            }
            else if (_selectedDHCPMode == DhcpMode.STATIC && (!IsValidIp(SelectedGatewayIP) || !IsValidIp(SelectedDeviceIP)))
            {
                _areWifiSettingsValid = false;
            }

            UpdateDeviceWifiConnectionStatus();
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Blank or null strings are rejected before WiFiHelper sees them.
        /// </summary>
        private bool IsValidIp(string ipAddress)
            => !string.IsNullOrWhiteSpace(ipAddress) && WiFiHelper.IsValidIp(ipAddress);

        private void ResetAllInputFields()
        {
            SelectedWifiNetwork = "";
            SelectedWifiPassword = "";
            SetReceiverIp(_localIPAddresses.Count > 0 ? _localIPAddresses[0].Name : "0.0.0.0");
            ResetReceiverPortToSettingsValue();
            SetSecurityType(SecurityType.Wpa2Personal);
            SetFrequencyBand(RsiBand.FullBand24GHz);
            SetDHCPMode(DhcpMode.AUTO);
            // Runs after SetReceiverIp, so these gateway-derived values replace the device and
            // gateway IPs that SetReceiverIp just built from the receiver address.
            SetGatewayIp(GetDefaultGatewayString());
            SetDeviceIp(GetIPAddressOnNetwork());
        }

        /// <summary>
        /// Skips silently without a network-capable device or while a USB command runs, so
        /// in-progress edits are not overwritten mid-command.
        /// </summary>
        public void FillDevicesStoredInfo()
        {
            if (!HasValidDevice || IsUSBCommandOngoing)
            {
                return;
            }

            NetworkConfiguration networkConfig = SelectedUSBDevice.NetworkConfiguration;
            // Must precede the other setters, since it resets all fields to defaults first.
            SetWifiNetwork(networkConfig.ssid);
            SetWifiPassword(networkConfig.psk);
            // The stored IPs are unsigned integers, and USBLibraryHelper turns them into dotted
            // strings.
            string serverIp = USBLibraryHelper.ParseUIntAsIPAddress(networkConfig.server_ip);
            // Refreshed before setting the receiver IP, so its colour is checked against the
            // current local addresses.
            ResetLocalIpAddreses();
            SetReceiverIp(serverIp);
            SetReceiverPort(networkConfig.server_port);
            SetSecurityType((SecurityType)networkConfig.security_type);
            SetFrequencyBand((RsiBand)networkConfig.rsi_band);
            SetDHCPMode((DhcpMode)networkConfig.dhcp_mode);
            SetDeviceIp(USBLibraryHelper.ParseUIntAsIPAddress(networkConfig.device_ip));
            // The gateway field is loaded from the configuration's network_ip_id value.
            SetGatewayIp(USBLibraryHelper.ParseUIntAsIPAddress(networkConfig.network_ip_id));
            ValidateValuesAndRaise();
        }

        /// <summary>
        /// Colour is driven by two tests: whether the address is a valid IP, and whether it is one
        /// of this machine's local addresses.
        /// </summary>
        private void ValidateReceiverIp(string ip = null)
        {
            ip ??= SelectedReceiverIP;
            ReceiverIpTextColor = UiUtilities.GetValidateableTextColor(WiFiHelper.IsValidIp(ip), _localIPAddresses.Exists(x => x.Name == ip));
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Clears first, so a failure partway leaves a partial or empty list. The error is logged
        /// and rethrown with a local-address error code.
        /// </summary>
        private void ResetLocalIpAddreses()
        {
            try
            {
                _localIPAddresses.Clear();
                foreach (System.Net.IPAddress ipAddress in NetworkHelper.GetAllLocalIPv4())
                {
                    _localIPAddresses.Add(new GenericDropdownOption(ipAddress.ToString()));
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Could not get local IP addresses");
                throw new ErrorCodeException(ErrorCode.DEVICE_MANAGER_WIFI_LOCAL_IP_ADDRESSES_FAILED, ex);
            }
        }

        private static string GetIPAddressOnNetwork()
        {
            StringBuilder iPAddressBuilder = new StringBuilder();
            string[] defaultGatewayOctets = GetDefaultGatewayString().Split('.');
            for (int i = 0; i < defaultGatewayOctets.Length - 1; i++)
            {
                iPAddressBuilder.Append(defaultGatewayOctets[i]);
                iPAddressBuilder.Append('.');
            }

            iPAddressBuilder.Append("128");
            return iPAddressBuilder.ToString();
        }

        private static string GetDefaultGatewayString()
            => NetworkHelper.GetDefaultGateway()?.ToString() ?? "0.0.0.0";

        /// <summary>
        /// One option per RsiBand value, named by its description. SetFrequencyBand(string) parses
        /// these names back into the enum.
        /// </summary>
        private static EventList<GenericDropdownOption> GetWifiBandTypes()
        {
            EventList<GenericDropdownOption> bandTypes = new EventList<GenericDropdownOption>();
            foreach (RsiBand type in Enum.GetValues(typeof(RsiBand)))
            {
                bandTypes.Add(new GenericDropdownOption(type.GetDescription()));
            }

            return bandTypes;
        }

        private static EventList<GenericDropdownOption> GetSecurityTypes()
        {
            EventList<GenericDropdownOption> securityTypes = new EventList<GenericDropdownOption>();
            foreach (SecurityType type in Enum.GetValues(typeof(SecurityType)))
            {
                securityTypes.Add(new GenericDropdownOption(type.GetDescription()));
            }

            return securityTypes;
        }

        /// <summary>
        /// Throws if validation failed or a scan is running. On success it records the applied
        /// status, posts a notification, sends tracking data and marks the metric as succeeded. On
        /// failure it marks the metric failed, logs by error type and rethrows with the
        /// apply-failed code.
        /// </summary>
        private async Task ApplyWifiSettingsAsync()
        {
            if (!CanApplyWifiSettings)
            {
                throw new InvalidOperationException("Attempted to apply wifi settings when not allowwd");
            }

            // Started before the try, so both outcome paths can report on the same metric.
            ApplyWiFiSettingsMetric applyWiFiSettingsMetric = LiveProductionMetricFactory.InitiateNewApplyWiFiSettingsMetric();
            using CancellationTokenSource source = CancellationHelper.GetSourceWithTimeout(APPLY_SETTINGS_TIMEOUT_SEC * 1000);
            try
            {
                SetUSBCommandStatus("Applying device Wi-Fi settings");
                NetworkSettingsInput input = new NetworkSettingsInput(
                    _customNetworkNameSelected ? CustomWifiNetwork : SelectedWifiNetwork,
                    SelectedWifiPassword,
                    SelectedReceiverIP,
                    _selectedReceiverPort,
                    _selectedSecurityType,
                    _selectedFrequencyBand,
                    _selectedDHCPMode,
                    SelectedDeviceIP,
                    SelectedGatewayIP
                );
                // The token is given both to Task.Run and to the device write, so a timeout can
                // cancel before or during the write.
                await Task.Run(async () =>
                {
                    await SelectedUSBDevice.WriteDeviceNetworkData(input, source.Token);
                }, source.Token);
                // Passing true lets a device that is not yet a Wi-Fi device show
                // Connected_NotShowingInStudio instead of NotConnected.
                UpdateDeviceWifiConnectionStatus(true);
                NotificationSystem.Log("WiFi settings successfully applied");
                MixPanelTrackingManager.TrackWifiSettingsApplied(SelectedUSBDevice, input, _customNetworkNameSelected);
                applyWiFiSettingsMetric.Succeeded();
            }
            catch (Exception ex)
            {
                applyWiFiSettingsMetric.Failed(ex);
                switch (ex)
                {
                    case USBCommandException usbEx:
                        USBCommandErrorInfo errorInfo = USBErrorCodes.GetErrorInfo(usbEx.resultCode, usbEx.errorCodeType);
                        Logger.Error(usbEx, errorInfo.ToString(), SelectedUSBDevice?.GetLogInfo());
                        break;
                    case TimeoutException timeoutEx:
                        Logger.Error(timeoutEx, "Write network data timed out for device: {Device}", SelectedUSBDevice?.GetLogInfo());
                        break;
                    default:
                        Logger.Error(ex, "Write network data failed for device: {Device}", SelectedUSBDevice?.GetLogInfo());
                        break;
                }
                throw new ErrorCodeException(ErrorCode.DEVICE_WIFI_APPLY_SETTINGS_FAILED, ex);
            }
            finally
            {
                // Clears the USB status on every outcome. The scanning flag is not involved here.
                SetUSBCommandStatus(null);
            }
        }

        /// <summary>
        /// The port colour shows two things: whether the port is in range, and whether it equals
        /// the Studio listen port. ShowReceiverPortResetButton relies on the same comparison.
        /// </summary>
        private void SetReceiverPort(int receiverPort)
        {
            _selectedReceiverPort = receiverPort;
            SelectedReceiverPort = receiverPort.ToString();
            ReceiverPortTextColor = UiUtilities.GetValidateableTextColor(WiFiHelper.IsInValidPortRange(_selectedReceiverPort), _studioReceiverPortValue == _selectedReceiverPort);
            ValidateValuesAndRaise();
        }

        private void SetSecurityType(string securityTypeString)
        {
            // Expects a description string as produced for the dropdown, not an enum name.
            if (!EnumExtensions.TryGetEnumFromDescription<SecurityType>(securityTypeString, out SecurityType securityType))
            {
                throw new InvalidCastException($"Could not cast {nameof(securityTypeString)} as {typeof(SecurityType)}");
            }
            SetSecurityType(securityType);
        }

        private void SetSecurityType(SecurityType securityType)
        {
            _selectedSecurityType = securityType;
            SelectedSecurityType = _selectedSecurityType.GetDescription();
            // Open networks need no password, so the password is cleared and validation skips that
            // check.
            ΙsSecurityTypeOpen = _selectedSecurityType == SecurityType.Open;
            if (ΙsSecurityTypeOpen)
            {
                SetWifiPassword("");
            }
            ValidateValuesAndRaise();
        }

        private void SetFrequencyBand(string frequencyBandString)
        {
            if (!EnumExtensions.TryGetEnumFromDescription<RsiBand>(frequencyBandString, out RsiBand frequencyBand))
            {
                throw new InvalidCastException($"Could not cast {nameof(frequencyBandString)} as {typeof(RsiBand)}");
            }
            SetFrequencyBand(frequencyBand);
        }

        private void SetFrequencyBand(RsiBand frequencyBand)
        {
            _selectedFrequencyBand = frequencyBand;
            SelectedFrequencyBand = _selectedFrequencyBand.GetDescription();
            ValidateValuesAndRaise();
        }

        private void SetDHCPMode(DhcpMode dhcpMode)
        {
            _selectedDHCPMode = dhcpMode;
            SelectedDhcpMode = _selectedDHCPMode.GetDescription();
            IsAutoDHCPMode = _selectedDHCPMode == DhcpMode.AUTO;
            ValidateValuesAndRaise();
        }

        /// <summary>
        /// Entry point for the manual scan button. It shows any failure in an error popup instead
        /// of letting it escape the async void.
        /// </summary>
        public async void ScanWifiNetworks()
        {
            try
            {
                await ScanWifiNetworksAsync();
            }
            catch (ErrorCodeException ecEx)
            {
                ErrorPopupPanel.ShowMessage(ecEx, transform);
            }
            catch (Exception ex)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_WIFI_NETWORKS_SCAN_FAILED, ex, transform);
            }
        }

        /// <summary>
        /// Resets every other field before storing the name. Callers that fill several fields must
        /// call this first.
        /// </summary>
        public void SetWifiNetwork(string networkName)
        {
            ResetAllInputFields();
            SelectedWifiNetwork = networkName;
            ValidateValuesAndRaise();
        }

        public void SetCustomWifiNetwork(string networkName)
        {
            CustomWifiNetwork = networkName;
            ValidateValuesAndRaise();
        }

        public void SetWifiPassword(string password)
        {
            SelectedWifiPassword = password;
            ValidateValuesAndRaise();
        }

        /// <summary>
        /// Blank input keeps the old value. An invalid address posts an error notification and also
        /// keeps it. A valid address sets the receiver IP and moves the device and gateway IPs onto
        /// its subnet, keeping their last octets.
        /// </summary>
        public void SetReceiverIp(string receiverIP)
        {
            if (!string.IsNullOrWhiteSpace(receiverIP))
            {
                if (!WiFiHelper.IsValidIp(receiverIP))
                {
                    NotificationSystem.Log($"{receiverIP} is not a valid IP address", NotificationType.Error);
                }
                else
                {
                    SelectedReceiverIP = receiverIP;
                    // Everything before the last dot is used as the subnet prefix, e.g.
                    // "192.168.1" from 192.168.1.50.
                    string selectedDeviceIP = SelectedReceiverIP.Substring(0, SelectedReceiverIP.LastIndexOf("."));
                    string deviceIP = SelectedDeviceIP != null && WiFiHelper.IsValidIp(SelectedDeviceIP) ? SelectedDeviceIP.Split('.')[3] : "128";
                    // Same idea for the gateway, defaulting the last octet to 1, e.g. 192.168.1.1.
                    string gatewayIP = SelectedGatewayIP != null && WiFiHelper.IsValidIp(SelectedGatewayIP) ? SelectedGatewayIP.Split('.')[3] : "1";
                    SetDeviceIp($"{selectedDeviceIP}.{deviceIP}");
                    SetGatewayIp($"{selectedDeviceIP}.{gatewayIP}");
                    ValidateReceiverIp();
                }
            }
            ValidateValuesAndRaise();
        }

        /// <summary>
        /// Text entry path. Non-numeric input throws InvalidCastException instead of storing
        /// anything.
        /// </summary>
        public void SetReceiverPort(string receiverPortString)
        {
            if (!int.TryParse(receiverPortString, out int receiverPort))
            {
                throw new InvalidCastException($"Could not cast {nameof(receiverPortString)} as {typeof(int)}");
            }
            SetReceiverPort(receiverPort);
        }

        public void ResetReceiverPortToSettingsValue()
        {
            SetReceiverPort(_studioReceiverPortValue);
        }

        /// <summary>
        /// Blank input is ignored and an invalid address only triggers a notification. Either way
        /// the previous value stays and validation still reruns.
        /// </summary>
        public void SetDeviceIp(string deviceIp)
        {
            if (!string.IsNullOrWhiteSpace(deviceIp))
            {
                if (!WiFiHelper.IsValidIp(deviceIp))
                {
                    NotificationSystem.Log($"{deviceIp} is not a valid IP address", NotificationType.Error);
                }
                else
                {
                    SelectedDeviceIP = deviceIp;
                }
            }
            ValidateValuesAndRaise();
        }

        /// <summary>
        /// Same rules as SetDeviceIp. A blank or invalid gateway leaves the previous gateway in
        /// place.
        /// </summary>
        public void SetGatewayIp(string gatewayIp)
        {
            if (!string.IsNullOrWhiteSpace(gatewayIp))
            {
                if (!WiFiHelper.IsValidIp(gatewayIp))
                {
                    NotificationSystem.Log($"{gatewayIp} is not a valid IP address", NotificationType.Error);
                }
                else
                {
                    SelectedGatewayIP = gatewayIp;
                }
            }
            ValidateValuesAndRaise();
        }

        /// <summary>
        /// True selects AUTO, false selects STATIC. STATIC makes validation also require a valid
        /// device and gateway IP.
        /// </summary>
        public void SetDHCPMode(bool isAuto)
        {
            SetDHCPMode(isAuto ? DhcpMode.AUTO : DhcpMode.STATIC);
        }

        /// <summary>
        /// Entry point for the Apply button. Any failure appears in an error popup instead of
        /// escaping the async void.
        /// </summary>
        public async void ApplyWifiSettings()
        {
            try
            {
                await ApplyWifiSettingsAsync();
            }
            catch (ErrorCodeException ecEx)
            {
                ErrorPopupPanel.ShowMessage(ecEx, transform);
            }
            catch (Exception ex)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_WIFI_APPLY_SETTINGS_FAILED, ex, transform);
            }
        }

        /// <summary>
        /// The new expanded state comes back from the player-prefs toggle, so it persists and is
        /// restored in Awake.
        /// </summary>
        public void ToggleAdvancedSettingsShown()
        {
            IsAdvancedSettingsExpanded = StudioRuntimeUnity.playerPrefs.ToggleCollapsibleSection(CollapsibleSections.DEVICE_MANAGER_WIFI_ADVANCED_SETTINGS);
            RaiseOnValueChanged();
        }
    }
}
