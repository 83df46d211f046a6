namespace Studio2.Scripts.URPUtility
{
    /// <summary>The render pipeline's post-process features the scene view switches on (the selection outlines).</summary>
    public static class UrpPostProcessUtility
    {
        public static bool OutlineEffectsEnabled { get; private set; }

        public static void EnableOutlineEffects()
        {
            OutlineEffectsEnabled = true;
        }
    }
}
