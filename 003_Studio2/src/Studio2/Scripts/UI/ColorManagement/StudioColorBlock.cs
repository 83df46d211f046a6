using System;

namespace Studio2.Scripts.UI.ColorManagement
{
    /// <summary>
    /// The colour tags of a button's states; the button turns them into a colour block through its theme.
    /// </summary>
    [Serializable]
    public class StudioColorBlock
    {
        public UIColorTags normalColorTag;
        public UIColorTags highligtedColorTag;
        public UIColorTags pressedColorTag;
        public UIColorTags selectedColorTag;
        public UIColorTags disabledColorTag;
        public float fadeDuration = 0.1f;
        public float colorMultiplier = 1f;
    }
}
