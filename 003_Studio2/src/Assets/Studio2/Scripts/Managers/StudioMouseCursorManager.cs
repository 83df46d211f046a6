namespace Assets.Studio2.Scripts.Managers
{
    /// <summary>
    /// The state of the studio's mouse cursor (default, resize, drag and drop...), set by the element under the pointer.
    /// </summary>
    public static class StudioMouseCursorManager
    {
        public static MouseCursorState CurrentState { get; private set; } = MouseCursorState.DEFAULT;

        public static void SetCursorState(MouseCursorState state)
        {
            CurrentState = state;
        }
    }
}
