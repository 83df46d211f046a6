/*
 * Base for a connected device whose properties all come from the last JSON state object the device
 * reported. Subclasses supply the connection type and SendCommand. Every command goes through
 * Execute, which passes any "state" in the reply to ApplyState. ApplyState swaps the state under a
 * lock, keeps or rebuilds the two glove objects, and raises onDeviceStatusUpdate when something
 * changed. InitializeDevice runs the first info command, and until it finishes GetStatus reports
 * INITIALIZING. Status, error and firmware checks combine this state with the firmware files found
 * in a folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DeviceLibrary.Helpers;
using DeviceLibrary.Interfaces;
using DeviceLibrary.Models;
using Entities.Extensions;
using Newtonsoft.Json.Linq;

namespace DeviceLibrary
{
    /// <summary>
    /// A connected device as the device library knows it: the state the device last reported, and its commands, which
    /// each connection (USB, Wi-Fi, a suit's glove port) carries its own way.
    /// </summary>
    public abstract class DeviceBase : IDevice
    {
        /// <summary>
        /// One lock covers _state and both glove fields, which ApplyState changes together.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Starts empty, so before any state arrives every Read returns the type's default; for
        /// example, HubSerialNumber is null.
        /// </summary>
        private JObject _state = new JObject();
        private IntegratedSmartgloveDevice _gloveLeft;
        private IntegratedSmartgloveDevice _gloveRight;
        private DeviceError _initializationError;

        public event EventHandler<bool> onDeviceInitialized;
        public event EventHandler onDeviceStatusUpdate;

        public string DeviceID { get; }
        /// <summary>
        /// Each of these reads its key from the current state on every call, so its value changes
        /// after each ApplyState.
        /// </summary>
        public string HubSerialNumber => Read<string>("serial");
        public string HubCpuID => Read<string>("cpuId");
        public string HubProductionAssemblyNumber => Read<string>("assembly");
        public string CustomName => Read<string>("name");
        public bool SupportsCustomName => Read<bool>("supportsName");
        /// <summary>
        /// A missing "sensors" key gives null, and null &gt; 0 is false.
        /// </summary>
        public bool HasSensors => ((JArray)State["sensors"])?.Count > 0;
        public bool IsRight => Read<bool>("isRight");
        public bool IsGloveReadySuit => Read<bool>("gloveReady");
        public bool SupportsBoostMode => Read<bool>("supportsBoost");
        public bool IsBoostModeEnabled => Read<bool>("boost");
        public IIntegratedSmartgloveDevice ConnectedGloveLeft => _gloveLeft;
        public IIntegratedSmartgloveDevice ConnectedGloveRight => _gloveRight;

        public bool IsInitializing { get; private set; }
        public bool HasInitialized { get; private set; }
        /// <summary>
        /// True only once initialization has finished and its info command did not throw. Errors
        /// the device reports do not affect it.
        /// </summary>
        public bool InitializedSuccessfully => HasInitialized && _initializationError == DeviceError.NONE;
        public bool HasError => ErrorType != DeviceError.NONE;
        /// <summary>
        /// A failed initialization hides whatever the device reports; otherwise the error comes
        /// from the state through GetReportedError.
        /// </summary>
        public DeviceError ErrorType => _initializationError != DeviceError.NONE ? _initializationError : GetReportedError();
        public bool IsUpdatingFirmware { get; protected set; }
        public bool RequireReboot { get; protected set; }
        public bool IsDisconnected { get; private set; }

        /// <summary>
        /// Returns the current object under the lock. ApplyState replaces this reference rather
        /// than editing the object.
        /// </summary>
        protected JObject State
        {
            get
            {
                lock (_lock)
                {
                    return _state;
                }
            }
        }

        protected DeviceBase(string deviceId)
        {
            DeviceID = deviceId;
        }

        public abstract ConnectionType GetConnectionType();

        /// <summary>
        /// Sends a command to the device and returns its reply; throws if the device refuses it.
        /// </summary>
        protected internal abstract Task<JObject> SendCommand(JObject request, CancellationToken cancellationToken);

        /// <summary>
        /// The "product" string must parse as an InputDevices name; a missing or unknown value
        /// gives Unknown.
        /// </summary>
        public InputDevices GetInputDevice(bool detailed = false)
        {
            if (!Enum.TryParse(Read<string>("product"), out InputDevices product))
            {
                return InputDevices.Unknown;
            }

            // Detailed mode keeps the exact product and maps it to its USB variant when the
            // connection is USB. The non-detailed path below folds variants into their family; for
            // example, CoilProUSB gives CoilPro.
            if (detailed)
            {
                return GetConnectionType() == ConnectionType.USB ? GetUsbVariant(product) : product;
            }

            return product.IsSmartsuitPro() ? InputDevices.Suit
                : product.IsSmartglove() ? InputDevices.Smartgloves
                : product == InputDevices.CoilProUSB ? InputDevices.CoilPro
                : product;
        }

        private static InputDevices GetUsbVariant(InputDevices product)
        {
            // The glove-ready suit keeps its own value over USB, and every other suit model
            // becomes the USB suit. For example, CoilPro over USB becomes CoilProUSB.
            return product.IsSmartsuitPro() && product != InputDevices.SmartsuitProGloveReady ? InputDevices.SmartsuitProUsb
                : product.IsSmartglove() ? InputDevices.SmartgloveUsb
                : product == InputDevices.CoilPro ? InputDevices.CoilProUSB
                : product;
        }

        /// <summary>
        /// Any exception from the info command is swallowed and recorded as DEVICE_NOT_INITIALIZED.
        /// The finally block sets HasInitialized even on failure, so GetStatus moves past
        /// INITIALIZING and shows the error. Both events fire only after the flags are final, and a
        /// later successful call clears an earlier failure.
        /// </summary>
        public async Task InitializeDevice()
        {
            IsInitializing = true;
            try
            {
                await Execute(new JObject { ["command"] = "info" }, CancellationToken.None);
                _initializationError = DeviceError.NONE;
            }
            catch (Exception)
            {
                _initializationError = DeviceError.DEVICE_NOT_INITIALIZED;
            }
            finally
            {
                IsInitializing = false;
                HasInitialized = true;
            }

            onDeviceInitialized?.Invoke(this, InitializedSuccessfully);
            RaiseStatusUpdate();
        }

        /// <summary>
        /// Sends a command and takes the state the device answers with.
        /// </summary>
        protected async Task<JObject> Execute(JObject request, CancellationToken cancellationToken)
        {
            // Exceptions from SendCommand reach the caller unchanged. A reply without an object
            // under "state" leaves the known state as it was.
            JObject reply = await SendCommand(request, cancellationToken);
            if (reply["state"] is JObject state)
            {
                ApplyState(state);
            }

            return reply;
        }

        /// <summary>
        /// Takes a state the device reported; raises a status update when something changed.
        /// </summary>
        public void ApplyState(JObject state)
        {
            lock (_lock)
            {
                // The deep comparison skips identical reports, so repeated identical polls raise
                // no event and keep the same glove objects.
                if (JToken.DeepEquals(_state, state))
                {
                    return;
                }

                _state = state;
                // A glove missing from the new state becomes null. UpdateGlove casts this device
                // to ISmartsuitProDevice, so glove entries need a subclass that implements it.
                _gloveLeft = UpdateGlove(_gloveLeft, state["gloveLeft"] as JObject, "left");
                _gloveRight = UpdateGlove(_gloveRight, state["gloveRight"] as JObject, "right");
            }

            // Raised after the lock is released, so handlers do not run while it is held.
            RaiseStatusUpdate();
        }

        private IntegratedSmartgloveDevice UpdateGlove(IntegratedSmartgloveDevice glove, JObject gloveState, string port)
        {
            if (gloveState == null)
            {
                return null;
            }

            // The glove object is reused while its "deviceId" stays the same, so anyone holding it
            // keeps seeing updates. A changed id builds a new glove for the given port.
            if (glove == null || glove.DeviceID != (string)gloveState["deviceId"])
            {
                glove = new IntegratedSmartgloveDevice((string)gloveState["deviceId"], (ISmartsuitProDevice)this, port);
            }

            glove.SensorWifiData.Read(gloveState["sensors"] as JArray);
            glove.ApplyState(gloveState);
            return glove;
        }

        public void MarkDisconnected()
        {
            // Nothing in this class clears the flag, and GetStatus checks it before anything else.
            IsDisconnected = true;
            RaiseStatusUpdate();
        }

        protected void RaiseStatusUpdate()
        {
            onDeviceStatusUpdate?.Invoke(this, EventArgs.Empty);
        }

        protected T Read<T>(string key)
        {
            JToken token = State[key];
            // Missing keys and JSON nulls give default(T): null for strings, false for bools and 0
            // for numbers. For example, a state without "error" reads as 0, which is NONE.
            return token == null || token.Type == JTokenType.Null ? default : token.ToObject<T>();
        }

        /// <summary>
        /// The checks run in priority order: a nonzero error reported by the device, then a missing
        /// serial, a missing assembly number, all sensors in bootloader, any sensor in bootloader,
        /// and finally any sensor uncalibrated. For example, if one of three sensors is in
        /// bootloader the result is SENSOR_IN_BOOTLOADER; if all three are, it is
        /// SENSORS_STARTED_IN_BOOTLOADER.
        /// </summary>
        private DeviceError GetReportedError()
        {
            var reported = (DeviceError)Read<int>("error");
            if (reported != DeviceError.NONE)
            {
                return reported;
            }

            var sensors = State["sensors"] as JArray ?? new JArray();
            if (string.IsNullOrWhiteSpace(HubSerialNumber))
            {
                return DeviceError.DEVICE_SERIAL_NUMBER_MISSING;
            }

            if (string.IsNullOrWhiteSpace(HubProductionAssemblyNumber))
            {
                return DeviceError.CASING_SERIAL_NUMBER_MISSING;
            }

            // The count check is needed because All is true on an empty array, which would
            // otherwise report bootloader for a device with no sensors.
            if (sensors.Count > 0 && sensors.All(s => (bool)s["bootloader"]))
            {
                return DeviceError.SENSORS_STARTED_IN_BOOTLOADER;
            }

            if (sensors.Any(s => (bool)s["bootloader"]))
            {
                return DeviceError.SENSOR_IN_BOOTLOADER;
            }

            return sensors.Any(s => !(bool)s["calibrated"]) ? DeviceError.SENSOR_CALIBRATION_DATA_MISSING : DeviceError.NONE;
        }

        public FirmwareVersion GetHubFirmwareVersion() => new FirmwareVersion(Read<uint>("hubFirmware"));

        public bool TryGetSensorData(out ComSensorData sensorData)
        {
            sensorData = null;
            if (!HasSensors)
            {
                return false;
            }

            sensorData = new ComSensorData();
            foreach (JToken sensor in (JArray)State["sensors"])
            {
                sensorData.Sensors.Add(new ComSensorInfo
                {
                    SensorType = (byte)sensor["type"],
                    SensorId = (string)sensor["id"],
                    Firmware = new FirmwareVersion((uint)sensor["firmware"]),
                    InBootloader = (bool)sensor["bootloader"],
                    HasCalibrationValues = (bool)sensor["calibrated"],
                    HasEMF = (bool)sensor["emf"],
                    HasMagnetometer = (bool)sensor["magnetometer"]
                });
            }

            return true;
        }

        public string GetLogInfo()
        {
            return $"{GetInputDevice(true)} {DeviceID} ({GetConnectionType()}, serial {HubSerialNumber}, CPU {HubCpuID}, " +
                   $"assembly {HubProductionAssemblyNumber}, hub firmware {GetHubFirmwareVersion()})";
        }

        /// <summary>
        /// Trims the name and sends an empty string for null. CustomName changes only if the reply
        /// carries a state.
        /// </summary>
        public async Task SetDeviceName(string name)
        {
            if (!SupportsCustomName)
            {
                throw new InvalidOperationException($"{GetLogInfo()} does not support custom names");
            }

            await Execute(new JObject { ["command"] = "rename", ["name"] = name?.Trim() ?? "" }, CancellationToken.None);
        }

        /// <summary>
        /// Sends the info command again; the name comes back through the returned state like every
        /// other property.
        /// </summary>
        public async Task LoadDeviceName()
        {
            await Execute(new JObject { ["command"] = "info" }, CancellationToken.None);
        }

        public async Task SetBoostModeEnabled(bool enabled)
        {
            if (!SupportsBoostMode)
            {
                throw new InvalidOperationException($"{GetLogInfo()} has no boost mode");
            }

            await Execute(new JObject { ["command"] = "boost", ["enabled"] = enabled }, CancellationToken.None);
        }

        public async Task EMFReset()
        {
            await Execute(new JObject { ["command"] = "emf_reset" }, CancellationToken.None);
        }

        /// <summary>
        /// Compares the newest hub file for the device's family with the version currently running.
        /// When the family has no hub file, the helper throws FileNotFoundException.
        /// </summary>
        public bool HasNewHubFirmware(string firmwareFolderPath, out FirmwareVersion latestVersion, out FirmwareVersion currentVersion)
        {
            currentVersion = GetHubFirmwareVersion();
            latestVersion = DeviceLibraryHelper.GetLatestFirmware(firmwareFolderPath, GetInputDevice(false), FirmwareKind.Hub);
            return latestVersion > currentVersion;
        }

        /// <summary>
        /// Returns false without reading the folder when the device has no sensors or no sensor
        /// version can be taken. Otherwise the current version is the one
        /// TryGetOldestSensorFirmware gives.
        /// </summary>
        public bool HasNewSensorFirmware(string firmwareFolderPath, out FirmwareVersion latestVersion, out FirmwareVersion currentVersion)
        {
            latestVersion = default;
            currentVersion = default;
            if (!TryGetSensorData(out ComSensorData sensorData) || !sensorData.TryGetOldestSensorFirmware(out currentVersion, true))
            {
                return false;
            }

            latestVersion = DeviceLibraryHelper.GetLatestFirmware(firmwareFolderPath, GetInputDevice(false), FirmwareKind.Sensor);
            return latestVersion > currentVersion;
        }

        public bool HasNewFirmware(string firmwareFolderPath)
        {
            // Short-circuits: the sensor check runs only when no newer hub file is found. A
            // missing hub file throws before the sensor check is reached.
            return HasNewHubFirmware(firmwareFolderPath, out _, out _) || HasNewSensorFirmware(firmwareFolderPath, out _, out _);
        }

        /// <summary>
        /// Checks the USB connection first, then initialization, then an update already in
        /// progress, and reports the first reason that applies. When none applies, the hub lookup
        /// below still runs, so a missing firmware file reaches the caller as
        /// FileNotFoundException.
        /// </summary>
        public virtual bool CanUpgradeFirmware(string firmwareFolderPath, out string cannotUpgradeReason)
        {
            cannotUpgradeReason = GetConnectionType() != ConnectionType.USB ? "Connect the device via USB to update its firmware"
                : !HasInitialized || IsInitializing ? "The device is still initializing"
                : IsUpdatingFirmware ? "A firmware update is already in progress"
                : null;

            if (cannotUpgradeReason == null)
            {
                // the firmware files must be there to upgrade or reinstall
                DeviceLibraryHelper.GetLatestFirmware(firmwareFolderPath, GetInputDevice(false), FirmwareKind.Hub);
            }

            return cannotUpgradeReason == null;
        }

        /// <summary>
        /// Follows a fixed precedence: disconnected, then initializing (which includes a running
        /// firmware update), then the OUTDATED_FIRMWARE error, then any other error, then available
        /// updates. A newer sensor file makes the update required, while a newer hub file only
        /// offers one. For example, a healthy device running hub 1.9.0 with a 2.0.0 hub file and
        /// current sensors shows HUB_UPDATE_AVAILABLE.
        /// </summary>
        public DeviceStatus GetStatus(string firmwareFolderPath)
        {
            if (IsDisconnected)
            {
                return DeviceStatus.DISCONNECTED;
            }

            if (!HasInitialized || IsInitializing || IsUpdatingFirmware)
            {
                return DeviceStatus.INITIALIZING;
            }

            if (ErrorType == DeviceError.OUTDATED_FIRMWARE)
            {
                return DeviceStatus.FIRMWARE_OUTDATED;
            }

            if (HasError)
            {
                return DeviceStatus.FIRMWARE_ERROR;
            }

            try
            {
                if (HasNewSensorFirmware(firmwareFolderPath, out _, out _))
                {
                    return DeviceStatus.FIRMWARE_OUTDATED;
                }

                if (HasNewHubFirmware(firmwareFolderPath, out _, out _))
                {
                    return DeviceStatus.HUB_UPDATE_AVAILABLE;
                }
            }
            catch (IOException)
            {
                // no firmware files for this device: nothing newer is known
            }

            return DeviceStatus.CONNECTED;
        }

        public string GetStatusMessage(string firmwareFolderPath)
        {
            // INITIALIZING covers two causes, and IsUpdatingFirmware tells them apart for the
            // message.
            return GetStatus(firmwareFolderPath) switch
            {
                DeviceStatus.DISCONNECTED => "Disconnected",
                DeviceStatus.INITIALIZING => IsUpdatingFirmware ? "Updating firmware" : "Initializing",
                DeviceStatus.FIRMWARE_OUTDATED => "Firmware update required",
                DeviceStatus.FIRMWARE_ERROR => $"Error: {ErrorType.GetDescription()}",
                DeviceStatus.HUB_UPDATE_AVAILABLE => "Firmware update available",
                _ => "Connected"
            };
        }
    }
}
