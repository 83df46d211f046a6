using System.Collections.Generic;
using System.Threading.Tasks;
using Entities.Components;

/// <summary>The selected team's actor presets, kept on the backend.</summary>
public partial class StudioRuntimeUnity
{
    public static Task<List<ActorProfilePreset>> ListActorProfilePresets()
    {
        return s_rmpApi.ListTeamActorPresets(selectedTeamId);
    }

    /// <summary>Saves a new actor preset for the selected team; returns its id.</summary>
    public static Task<string> CreateActorProfilePreset(ActorProfileData presetData)
    {
        return s_rmpApi.CreateTeamActorPreset(selectedTeamId, presetData);
    }

    public static Task UpdateActorProfilePreset(ActorProfilePreset preset)
    {
        return s_rmpApi.UpdateTeamActorPreset(selectedTeamId, preset);
    }

    public static Task DeleteActorProfilePreset(ActorProfilePreset preset)
    {
        return s_rmpApi.DeleteTeamActorPreset(selectedTeamId, preset);
    }
}
