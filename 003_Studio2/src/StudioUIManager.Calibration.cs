/*
 * Static events that carry calibration requests and results between the UI and the calibration
 * flow. Each Fire method raises its event with a null sender and does nothing when no handler is
 * attached.
 */
using System;
using Assets.Studio2.Scripts.Views.SceneView.UI.Calibration;
using Entities.Components;
using Studio2.Scripts.Models.DataClasses;

/// <summary>The calibration requests of the UI (actor context menu) and what the calibration flow tells others.</summary>
public static partial class StudioUIManager
{
    public static event EventHandler<CalibrationRequestArgs> onRequestNewtonCalibration;
    public static event EventHandler onRequestAllNewtonsCalibration;
    /// <summary>
    /// Raised with the NewtonComponent whose calibration has finished.
    /// </summary>
    public static event EventHandler<NewtonComponent> onNewtonCalibrated;
    public static event EventHandler<CameraLookAtArgs> onRequestCameraLookAt;

    public static void FireOnRequestNewtonCalibration(CalibrationRequestArgs args) => onRequestNewtonCalibration?.Invoke(null, args);

    public static void FireOnNewtonCalibrated(NewtonComponent newton) => onNewtonCalibrated?.Invoke(null, newton);

    public static void FireOnRequestCameraLookAt(CameraLookAtArgs args) => onRequestCameraLookAt?.Invoke(null, args);
}
