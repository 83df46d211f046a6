using System.Collections.Generic;
using Entities.Components;
using UnityEngine;

public partial class StudioUIManagerConfig
{
    /// <summary>The colour of a humanoid mapping status text in the humanoid details.</summary>
    public readonly Dictionary<HumanoidComponent.Status, Color> HumanoidStatusColors = new Dictionary<HumanoidComponent.Status, Color>
    {
        { HumanoidComponent.Status.NotMapped, Color.white },
        { HumanoidComponent.Status.Incomplete, Color.yellow },
        { HumanoidComponent.Status.Valid, Color.green },
    };

    /// <summary>The icon shown next to a humanoid mapping status.</summary>
    public readonly Dictionary<HumanoidComponent.Status, Texture2D> HumanoidStatusIcons = new Dictionary<HumanoidComponent.Status, Texture2D>
    {
        { HumanoidComponent.Status.NotMapped, Texture2D.whiteTexture },
        { HumanoidComponent.Status.Incomplete, Texture2D.whiteTexture },
        { HumanoidComponent.Status.Valid, Texture2D.whiteTexture },
    };
}
