/*
 * Keeps a character's humanoid mapping as bone names rather than entity references, and resolves
 * each name on demand by searching the character entity and its descendants. Every change goes
 * through SetBoneNames, whether it is a single bone, an applied map or an auto-map. SetBoneNames
 * replaces the dictionary with a copy, reports the new status to the world and raises
 * onStatusChanged. Status is recomputed from the required bones on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities.Character.Humanoid;
using EntityTypes.Animation;
using Newtonsoft.Json;

namespace Entities.Components
{
    /// <summary>A character's humanoid mapping: which bone entity of its skeleton plays each humanoid bone.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class HumanoidComponent : EntityComponent
    {
        public enum Status
        {
            NotMapped,
            Incomplete,
            Valid
        }

        [JsonProperty("bones")]
        private Dictionary<HumanBodyBone, string> _boneNames = new Dictionary<HumanBodyBone, string>();

        public event EventHandler onStatusChanged;

        public Status status
        {
            get
            {
                if (_boneNames.Count == 0)
                    return Status.NotMapped;
                // A non-empty map whose names no longer match any bone still counts as Incomplete,
                // not NotMapped.
                return HumanoidCharacterMapping.RequiredBones.All(b => GetBoneEntity(b) != null) ? Status.Valid : Status.Incomplete;
            }
        }

        public string statusText => status switch
        {
            Status.Valid => "Humanoid mapping complete",
            Status.Incomplete => $"Missing bones: {string.Join(", ", HumanoidCharacterMapping.RequiredBones.Where(b => GetBoneEntity(b) == null))}",
            _ => "No humanoid mapping"
        };

        public Entity GetBoneEntity(HumanBodyBone bone)
        {
            if (entity == null || !_boneNames.TryGetValue(bone, out var boneName))
                return null;

            // When several entities share the name, the first in GetSelfAndDescendants order wins,
            // and a renamed bone stops resolving.
            return entity.GetSelfAndDescendants().FirstOrDefault(e => e.name == boneName);
        }

        /// <summary>Maps a humanoid bone to a bone entity of this character's skeleton, or unmaps it with null.</summary>
        public void SetBoneEntity(HumanBodyBone bone, Entity boneEntity)
        {
            // Works on a copy so the stored map changes only through SetBoneNames.
            var map = new Dictionary<HumanBodyBone, string>(_boneNames);
            if (boneEntity == null)
                map.Remove(bone);
            else
                map[bone] = boneEntity.name;
            SetBoneNames(map);
        }

        public HumanoidCharacterBoneMap CreateNewMapFromReferences() =>
            new HumanoidCharacterBoneMap(entity?.name, new Dictionary<HumanBodyBone, string>(_boneNames));

        public void ApplyBoneMap(HumanoidCharacterBoneMap map) => SetBoneNames(map.boneNames);

        public void AutoMapFromHumanIKConvention() => AutoMap(HumanoidCharacterMapping.HumanIKConvention);

        public void AutoMapFromMotionLibraryConvention() => AutoMap(HumanoidCharacterMapping.MotionLibraryConvention);

        /// <summary>Maps every humanoid bone whose conventional name is found in the skeleton (ignoring case).</summary>
        private void AutoMap(IReadOnlyDictionary<HumanBodyBone, string> convention)
        {
            // Needs an entity. The result replaces the whole map, so bones mapped by hand but
            // absent from the convention are dropped.
            var names = entity.GetSelfAndDescendants().Select(e => e.name).ToList();
            var map = new Dictionary<HumanBodyBone, string>();
            foreach (var pair in convention)
            {
                // Picks the first skeleton name that equals the convention's name ignoring case,
                // and stores the skeleton's own spelling.
                var found = names.FirstOrDefault(n => string.Equals(n, pair.Value, StringComparison.OrdinalIgnoreCase));
                if (found != null)
                    map[pair.Key] = found;
            }

            SetBoneNames(map);
        }

        private void SetBoneNames(IDictionary<HumanBodyBone, string> boneNames)
        {
            _boneNames = new Dictionary<HumanBodyBone, string>(boneNames);
            // Notifies even when the new map equals the old one.
            NotifyChanged(nameof(status), status);
            onStatusChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
