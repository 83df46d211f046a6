using System.Collections.Generic;
using System.Linq;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Newtonsoft.Json;

namespace Entities.Devices
{
    /// <summary>The device a layer was recorded from, kept by device id and found again in the world of the layer's animatables.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class DeviceSourceReference<T> where T : BaseLiveInputComponent
    {
        [JsonProperty("deviceId")]
        public string deviceId { get; private set; }

        public DeviceSourceReference()
        {
        }

        public DeviceSourceReference(string deviceId)
        {
            this.deviceId = deviceId;
        }

        public T GetReferencedComponent(IEnumerable<AnimatableComponent> animatables) =>
            animatables.Select(a => a.entity?.world).FirstOrDefault(w => w != null)?.entities
                .Select(e => e.GetComponent<T>())
                .FirstOrDefault(c => c != null && c.DeviceID == deviceId);
    }
}
