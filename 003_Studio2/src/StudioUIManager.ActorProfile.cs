using System;
using Studio2.Scripts.Models.DataClasses;

/// <summary>Camera requests of the actor-profile panels: frame the actor being edited, then go back to the view before.</summary>
public static partial class StudioUIManager
{
    public static event EventHandler<CameraViewActorArgs> onCameraViewActor;

    public static event EventHandler onRequestPreviousCameraView;

    public static void FireOnCameraViewActor(CameraViewActorArgs args) => onCameraViewActor?.Invoke(null, args);

    public static void FireOnRequestPreviousCameraView() => onRequestPreviousCameraView?.Invoke(null, EventArgs.Empty);
}
