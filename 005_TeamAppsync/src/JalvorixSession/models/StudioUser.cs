using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using Newtonsoft.Json;

namespace JalvorixSession.models
{
    /// <summary>A member of a team: the signed-in user, or a collaborator listed in the team's details.</summary>
    public class StudioUser
    {
        [JsonProperty("user_id")]
        public UserId userId { get; set; }
        public string email { get; set; }
        public string given_name { get; set; }
        public string family_name { get; set; }

        /// <summary>The user's role in the selected team.</summary>
        public RmpTeamRole role { get; set; }

        [JsonIgnore]
        public string displayName => $"{given_name} {family_name}".Trim();

        /// <summary>Creators and owners may create projects and scenes; the other roles only look.</summary>
        [JsonIgnore]
        public bool canCreate => role == RmpTeamRole.creator || role == RmpTeamRole.owner;

        /// <summary>Owners and billing admins may top up the team's balance.</summary>
        [JsonIgnore]
        public bool canAddToTeamBalance => role == RmpTeamRole.owner || role == RmpTeamRole.billing_admin;

        /// <summary>Those who may top up the team's balance, and creators, may spend it (buy motion-library assets).</summary>
        [JsonIgnore]
        public bool canUseTeamBalance => canAddToTeamBalance || role == RmpTeamRole.creator;

        public bool HasName()
        {
            return !string.IsNullOrWhiteSpace(displayName);
        }
    }
}
