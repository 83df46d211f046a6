using EntityTypes.Enums;
using UnityEngine;

/// <summary>
/// The scene view's icon set: the icon of each kind of scene outliner entry.
/// </summary>
public partial class StudioIconManagerConfig
{
    public SerializedDictionary<SceneElementType, Sprite> SceneEntryTypes = new SerializedDictionary<SceneElementType, Sprite>();
}
