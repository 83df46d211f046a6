using Assets.Studio2.Scripts.Managers;

namespace Studio.Scripts.Jalvorix.UI
{
    /// <summary>
    /// Sets the mouse cursor for grabbing resize handles.
    /// </summary>
    public class MouseManager
    {
        public static MouseManager I { get; } = new MouseManager();

        public void SetVerticalGrab()
        {
            StudioMouseCursorManager.SetCursorState(MouseCursorState.RESIZE_VERTICAL);
        }

        public void SetHorizontalGrab()
        {
            StudioMouseCursorManager.SetCursorState(MouseCursorState.RESIZE_HORIZONTAL);
        }

        /// <summary>Resizing both ways at once (a corner handle).</summary>
        public void SetDiagonalTopBottomGrab()
        {
            StudioMouseCursorManager.SetCursorState(MouseCursorState.MOVE_4_WAYS);
        }
    }
}
