using Entities.Helper;

namespace Entities.Components
{
    /// <summary>An actor profile saved on the team's backend: its id there and the profile (name, colour, measurements).</summary>
    public class ActorProfilePreset
    {
        public ActorProfilePreset(string id, ActorProfileData presetData)
        {
            Id = id;
            PresetData = presetData;
        }

        public string Id { get; }

        public ActorProfileData PresetData { get; private set; }

        public void UpdatePresetData(ActorProfileData presetData)
        {
            PresetData = presetData;
        }

        /// <summary>After the height changed: the measurements left to their defaults follow the new height.</summary>
        public void AutoScaleDimensions()
        {
            ActorProfileHelper.AutoScaleDimensions(PresetData.Measurements);
        }
    }
}
