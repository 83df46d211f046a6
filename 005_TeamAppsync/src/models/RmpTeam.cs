/*
 * A team with its details, one user list for each role, a deletion flag, its creator and its
 * license. Each role list starts empty rather than null, so members can be added to a new team at
 * once.
 */
using System;
using System.Collections.Generic;
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models
{
    public class RmpTeam
    {
        public TeamId team_id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string description { get; set; }
        public List<UserId> rmp_owners { get; set; } = new();
        public List<UserId> rmp_billing_admins { get; set; } = new();
        public List<UserId> rmp_members { get; set; } = new();
        public List<UserId> rmp_creators { get; set; } = new();
        public List<UserId> rmp_viewers { get; set; } = new();
        public bool deleted { get; set; }
        public DateTime created_at { get; set; }
        public UserId created_by { get; set; }
        public RmpTeamLicense license { get; set; }
    }
}
