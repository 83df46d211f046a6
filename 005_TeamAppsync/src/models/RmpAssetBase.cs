using System;
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models
{
    /// <summary>What every team asset the backend keeps (project, scene, asset) has in common.</summary>
    public abstract class RmpAssetBase
    {
        public string name { get; set; }
        public UserId created_by { get; set; }
        public DateTime created_at { get; set; }
        public DateTime last_modified { get; set; }
        public bool is_deleted { get; set; }
    }
}
