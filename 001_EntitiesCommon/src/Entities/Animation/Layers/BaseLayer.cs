using System;
using System.Linq;
using Entities.Animation.Actions;
using Entities.Animation.Constraints;
using Entities.Helper;
using Newtonsoft.Json;

namespace Entities.Animation.Layers
{
    /// <summary>One track of a clip: an action played over a time range for one part of the actor.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class BaseLayer
    {
        [JsonProperty("guid")]
        private Guid _guid = Guid.NewGuid();

        [JsonProperty]
        public LayerRole role;

        [JsonProperty]
        public TimeRangeLong range;

        [JsonProperty]
        public readonly AnimationAction action = new AnimationAction();

        /// <summary>The entity (actor, hand or face) this layer animates.</summary>
        [JsonProperty]
        public ComponentReference target = new ComponentReference();

        /// <summary>The live-input component (device) the layer was recorded from.</summary>
        [JsonProperty]
        public ComponentReference liveInput = new ComponentReference();

        public event EventHandler<ChangeRequestEventArgs> onChangeRequested;

        public Guid guid => _guid;

        public T[] GetConstraints<T>() where T : BaseConstraint => action.constraints.OfType<T>().ToArray();

        public string GetFriendlyName() => role switch
        {
            LayerRole.Suit => "Body",
            LayerRole.GloveL => "Left hand",
            LayerRole.GloveR => "Right hand",
            LayerRole.FaceCapture => "Face",
            _ => "Layer"
        };

        /// <summary>Asks the clip to re-run its filters over a part of this layer.</summary>
        public void RequestChange(TimeRangeLong changedRange) => onChangeRequested?.Invoke(this, new ChangeRequestEventArgs(changedRange));

        public bool TryGetFirstLayerLiveInputComponent<T>(out T component) where T : class
        {
            component = liveInput.component as T;
            return component != null;
        }
    }
}
