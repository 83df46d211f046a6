using System;
using Studio2.Scripts.Views.Entities3DView;

namespace Studio2.Scripts.Events
{
    /// <summary>Raised when the 3D view's camera moves, so what is sized to the view (gizmos) can follow.</summary>
    public static class ViewPortEvents
    {
        public static event EventHandler<CameraNavigationOperationType> OnViewPortChanged;

        public static void RaiseViewPortChanged(object sender, CameraNavigationOperationType operation)
        {
            OnViewPortChanged?.Invoke(sender, operation);
        }
    }
}
