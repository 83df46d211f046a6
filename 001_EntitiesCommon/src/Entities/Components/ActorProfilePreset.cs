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
    }
}
