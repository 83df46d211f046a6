using System;
using Assets.Studio2.Scripts.Managers.Dummy;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.UI.MessageBox;
using UnityEngine;
using Xunit;

namespace Studio2.Tests.UI
{
    [Collection("UI")]
    public class ErrorPopupTests
    {
        // C1: ErrorPopupPanel.ShowMessage shows the error's title and code from the list of known errors with a
        // copy of the log; the same code again while it is shown adds to its counter instead of a second popup,
        // and closing it shows the next queued error; a code missing from the list keeps its number.
        [Fact]
        public void RepeatedErrorIsMergedIntoTheShownMessageWithACounter()
        {
            DependencySolver.Register(StudioInjectionKey.IMixPanelTrackingManager, new StudioMixPanelTrackingManagerDummy());
            var go = UnityHost.NewInactive("ErrorPopup");
            var panel = go.AddComponent<ErrorPopupPanel>();
            go.SetActive(true);
            UnityPlayerLoop.RunFrame(0.02f);

            ErrorPopupPanel.ShowMessage(ErrorCode.EXPORT_CLIPS_FAILED, new InvalidOperationException("disk full"));
            ErrorPopupPanel.ShowMessage(ErrorCode.EXPORT_CLIPS_FAILED, new InvalidOperationException("disk full"));
            ErrorPopupPanel.ShowMessage(ErrorCode.CREATE_SCENE_FAILED, new InvalidOperationException("offline"));
            UnityPlayerLoop.RunFrame(0.02f);

            Assert.True(panel.IsVisible);
            Assert.Equal("Failed to export clips", panel.ErrorTitle);
            Assert.Equal(((int)ErrorCode.EXPORT_CLIPS_FAILED).ToString(), panel.ErrorCode);
            Assert.Equal("1", panel.MessageRepeatNumber);
            Assert.Equal("disk full", panel.ErrorDescription);

            panel.CloseFloatingPanel();
            Assert.True(panel.IsVisible);
            Assert.Equal("Failed to create scene", panel.ErrorTitle);
            Assert.Equal("", panel.MessageRepeatNumber);
            Assert.Equal(System.IO.Path.GetFileName(panel.ErrorLogFileName), panel.ErrorLogFileName);
            Assert.True(System.IO.File.Exists(StudioRuntimeUnity.GetErrorLogFullPath(panel.ErrorLogFileName)));

            // A code without texts of its own is shown as an unknown error, under its own code.
            ErrorPopupPanel.ShowMessage(ErrorCode.CALIBRATION_FAILED, new InvalidOperationException("no actor"));
            panel.CloseFloatingPanel();
            Assert.Equal("Unknown error", panel.ErrorTitle);
            Assert.Equal(((int)ErrorCode.CALIBRATION_FAILED).ToString(), panel.ErrorCode);

            UnityEngine.Object.DestroyImmediate(go);
        }
    }
}
