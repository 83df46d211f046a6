using EntityTypes.Enums;
using UnityEngine;

public partial class StudioIconManagerConfig
{
    /// <summary>Icon of each kind of scene outliner entry.</summary>
    public SerializedDictionary<SceneElementType, Sprite> SceneEntryTypes = new SerializedDictionary<SceneElementType, Sprite>();
}
