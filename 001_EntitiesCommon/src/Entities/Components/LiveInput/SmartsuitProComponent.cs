/*
 * Represents a Smartsuit Pro body-capture suit as a sensor hub whose live action drives its
 * entity.
 */
using DeviceLibrary;
using Entities.Animation.Actions;
using Entities.Animation.Actions.LiveActions;
using Newtonsoft.Json;

namespace Entities.Components.LiveInput
{
    /// <summary>A Smartsuit Pro (body capture) in the scene.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class SmartsuitProComponent : SensorHubComponent
    {
        public SmartsuitProComponent(string deviceId, InputDevices detailedInputDevice = InputDevices.SmartsuitPro)
            : base(deviceId, detailedInputDevice)
        {
        }

        /// <summary>
        /// Without detail, GetInputDevice reports Suit; SmartsuitPro comes only from a detailed
        /// query.
        /// </summary>
        protected override InputDevices family => InputDevices.Suit;

        public override BaseLiveAction CreateLiveAction() => new SmartsuitProLiveAction(entity.name, DeviceID, entity);
    }
}
