using System;
using Newtonsoft.Json;

namespace Entities
{
    /// <summary>Identity of a scene folder; compared by value.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class FolderId : IEquatable<FolderId>
    {
        [JsonConstructor]
        public FolderId(string value)
        {
            Value = value ?? throw new ArgumentNullException(nameof(value));
        }

        [JsonProperty("value")]
        public string Value { get; }

        public static FolderId NewId() => new FolderId(Guid.NewGuid().ToString());

        public bool Equals(FolderId other) => other != null && Value == other.Value;
        public override bool Equals(object obj) => Equals(obj as FolderId);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value;
    }
}
