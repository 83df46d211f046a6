/*
 * Diagnostics entry for a glove device. It maps incoming per-sensor data by sensor name to the
 * sensor entries assigned in the inspector, and adds a warning flag for the SANE case. The flag is
 * computed when the device is initialized and cleared when the diagnostic device is reset.
 */
using System.Collections.Generic;
using System.Linq;
using DeviceLibrary.Helpers;
using DeviceLibrary.Interfaces;
using Entities.Animation.Actions;
using Entities.JalvorixCaptureTools.SensorHub.Smartglove;
using EntityTypes.LiveInputFrames;
using Jalvorix.Smartsuit.Studio;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.UI.Elements;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
    public class SmartgloveDiagnosticsEntry : DeviceDiagnosticsEntry
    {
        [SerializeField] private SerializedDictionary<SmartgloveMCUSensorName, DeviceSensorEntry> sensors
            = new SerializedDictionary<SmartgloveMCUSensorName, DeviceSensorEntry>();
        [SerializeField] public GameObject gloveContainer;

        protected override List<DeviceSensorEntry> GetSensorEntries()
        {
            return sensors.Values.ToList();
        }

        protected override bool TryGetSensorEntry(IMCUSensorData sensor, out DeviceSensorEntry sensorEntry)
        {
            // The helper turns the sensor data into a SmartgloveMCUSensorName; a name with no
            // configured entry returns false.
            return sensors.TryGetValue(DeviceLibraryHelper.GetSmartgloveSensorName(sensor), out sensorEntry);
        }

        protected override void InitializeDevice()
        {
            base.InitializeDevice();

            // False when the device is not an ISmartgloveDevice.
            bool hasSANE = Device is ISmartgloveDevice smartgloveDevice && DeviceLibraryHelper.HasSANE(smartgloveDevice);
            // Any null along the chain, such as no live action or no SmartglovesComponent, counts
            // as not available.
            bool coilProAvailable = DeviceLiveAction?.GetLiveInputComponent<Entities.Components.LiveInput.SmartglovesComponent>()?.IsCoilProAvailable() ?? false;

            // The warning shows only when the glove has SANE and IsCoilProAvailable also reports
            // true.
            ShowSANEWarning = hasSANE && coilProAvailable;
            RaiseOnValueChanged();
        }

        public override void ResetDiagnosticDevice()
        {
            base.ResetDiagnosticDevice();

            ShowSANEWarning = false;
            RaiseOnValueChanged();
        }

        public bool ShowSANEWarning { get; private set; }

        public void OpenSANEInfoPopup()
        {
            FloatingPanel.OpenGenericPopup(GenericPopups.SMARTGLOVES_SANE_INFO);
        }
    }
}
