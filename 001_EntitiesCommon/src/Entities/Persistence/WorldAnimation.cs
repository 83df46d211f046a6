/*
 * Holds a world's clips and live actions in observable lists; only the clips are saved, through a
 * private list copied out on save and refilled on load.
 */
using System.Collections.Generic;
using System.Linq;
using Entities.Abstractions.Generics;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation.ClipPlayer;
using Newtonsoft.Json;

namespace Entities.Persistence
{
    /// <summary>The clips (clip players) of a world and the live actions feeding it.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class WorldAnimation
    {
        public readonly EventList<IClipPlayer> sceneAnimationClips = new EventList<IClipPlayer>();

        public readonly EventList<BaseLiveAction> sceneLiveActions = new EventList<BaseLiveAction>();

        /// <summary>
        /// Auto type names let loading rebuild each concrete clip player behind the interface.
        /// </summary>
        [JsonProperty("clips", ItemTypeNameHandling = TypeNameHandling.Auto, ObjectCreationHandling = ObjectCreationHandling.Replace)]
        private List<IClipPlayer> SerializedClips
        {
            get => sceneAnimationClips.ToList();
            set
            {
                // Refilling keeps the same readonly EventList, and each clip goes through its Add.
                sceneAnimationClips.Clear();
                foreach (var clip in value)
                    sceneAnimationClips.Add(clip);
            }
        }
    }
}
