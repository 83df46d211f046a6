using System.Linq;
using DeviceLibrary;
using Newtonsoft.Json;

namespace Entities.Components.LiveInput
{
    /// <summary>A device with a sensor hub (suit or glove): its sensors are MCU sensor components on its child entities.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class SensorHubComponent : BaseLiveInputComponent
    {
        protected SensorHubComponent(string deviceId, InputDevices detailedInputDevice) : base(deviceId, detailedInputDevice)
        {
        }

        public MCUSensorComponent GetMCUComponentForSensorType(byte sensorType) =>
            entity?.GetComponentsInChildren<MCUSensorComponent>().FirstOrDefault(s => s.GetSensorType() == sensorType);
    }
}
