using System;

namespace Entities
{
    /// <summary>Something the scene lists: an entity, a clip or a clip group.</summary>
    public interface ISceneElement
    {
        /// <summary>
        /// Identifies the element; name is what the scene shows.
        /// </summary>
        Guid guid { get; }
        string name { get; }
    }
}
