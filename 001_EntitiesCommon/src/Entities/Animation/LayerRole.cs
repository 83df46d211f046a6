using System;

namespace Entities.Animation
{
    /// <summary>What part of an actor a layer drives.</summary>
    [Flags]
    public enum LayerRole
    {
        None = 0,
        Suit = 1,
        GloveL = 2,
        GloveR = 4,
        FaceCapture = 8
    }
}
