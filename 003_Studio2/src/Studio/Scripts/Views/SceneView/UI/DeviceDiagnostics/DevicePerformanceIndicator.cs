/*
 * Turns a whole-number performance percentage into a health level, a status message and a colour
 * for one diagnostics category. The constructor fixes the title, description, thresholds and
 * per-level messages by category. UpdateIndicatorPerformancePercent must be called before content
 * and contentColor are read, since both stay unset until then. The tooltip panel copies these
 * fields when shown.
 */
using System.Collections.Generic;
using Studio2.Scripts.UI.ColorManagement;
using Studio2.Scripts.Utilities;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
    public class DevicePerformanceIndicator
    {
        public DevicePerformanceTypes devicePerformanceType;
        public int badPerformanceThreshold;
        public int mediumPerformanceThreshold;
        private Dictionary<PerformanceHealthStatus, string> statusTexts;

        public int percent { get; private set; }
        public string title { get; private set; }
        public string description { get; private set; }
        public string content { get; private set; }
        public Color contentColor { get; private set; }

        public DevicePerformanceIndicator(DevicePerformanceTypes devicePerformanceType)
        {
            this.devicePerformanceType = devicePerformanceType;

            // Any category other than CpuSolver, including unknown values, falls into the network
            // branch and gets its texts and thresholds.
            switch (devicePerformanceType)
            {
                case DevicePerformanceTypes.NetworkHealth:
                default:
                    title = "Packets (WiFi)";
                    description = "Ιndicates if enough WiFi packets are being received.";
                    // Both thresholds are exclusive upper bounds: below 50 is Bad, 50 to 98 is
                    // Medium, and 99 or more is Good, so 98 still counts as Medium.
                    badPerformanceThreshold = 50;
                    mediumPerformanceThreshold = 99;
                    
                    statusTexts = new Dictionary<PerformanceHealthStatus, string>
                    {
                        { PerformanceHealthStatus.Bad, "Poor performance - improve your network conditions." },
                        { PerformanceHealthStatus.Medium, "Network conditions can be improved." },
                        { PerformanceHealthStatus.Good, "Everything's looking good." }
                    };
                    break;
                case DevicePerformanceTypes.CpuSolver:
                    title = "Solver (CPU)";
                    description = "Indicates if your CPU can process frames fast enough.";
                    badPerformanceThreshold = 50;
                    mediumPerformanceThreshold = 99;
                    
                    statusTexts = new Dictionary<PerformanceHealthStatus, string>
                    {
                        { PerformanceHealthStatus.Bad, "Poor performance - improve your processing power." },
                        { PerformanceHealthStatus.Medium, "CPU performance can be improved." },
                        { PerformanceHealthStatus.Good, "Everything's looking good." }
                    };
                    break;
            }
        }

        public void UpdateIndicatorPerformancePercent(int percent)
        {
            this.percent = percent;
            // The dictionary holds an entry for each of the three levels that
            // GetDeviceStatusFromPercentage can return, so the lookup always finds a message.
            content = statusTexts[GetDeviceStatusFromPercentage(percent)];
            contentColor = GetPerformanceHealthColor(percent);
        }

        private PerformanceHealthStatus GetDeviceStatusFromPercentage(int percent)
        {
            if (percent < badPerformanceThreshold)
            {
                return PerformanceHealthStatus.Bad;
            }

            if (percent < mediumPerformanceThreshold)
            {
                return PerformanceHealthStatus.Medium;
            }

            return PerformanceHealthStatus.Good;
        }

        private Color GetPerformanceHealthColor(int percent)
        {
            // Bad has no case and falls through to the error colour after the switch.
            switch (GetDeviceStatusFromPercentage(percent))
            {
                case PerformanceHealthStatus.Good:
                    return StudioColorManager.GetColor(UIColorTags.SignalSuccessPrimary);
                case PerformanceHealthStatus.Medium:
                    return StudioColorManager.GetColor(UIColorTags.SignalWarningPrimary);
            }

            return StudioColorManager.GetColor(UIColorTags.SignalErrorPrimary);
        }
    }
}
