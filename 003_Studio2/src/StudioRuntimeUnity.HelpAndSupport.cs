using System;
using System.IO;
using System.Net;
using Jalvorix;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// The diagnostics of the help and support menu: the recording of what the Wi-Fi devices send to the device driver
/// (one JSON line per packet, in a file of the log folder, for support to replay) and the log folder itself.
/// </summary>
public partial class StudioRuntimeUnity
{
    private static readonly object s_driverRecordingLock = new object();
    private static StreamWriter s_driverRecording;

    /// <summary>Folder, inside the log folder, of the Wi-Fi device recordings.</summary>
    public static string DriverRecordingsPath => Path.Combine(LogFilePath, "WiFiDeviceRecordings");

    public static bool IsDriverRecordingEnabled() => s_driverRecording != null;

    /// <summary>
    /// Starts recording the packets the device driver receives into a new file of <see cref="DriverRecordingsPath"/>,
    /// or stops the recording under way.
    /// </summary>
    public static void ToggleDriverRecordingEnabled()
    {
        lock (s_driverRecordingLock)
        {
            if (s_driverRecording != null)
            {
                WifiManager.MotionEngineListener.onPacketReceived -= RecordDriverPacket;
                s_driverRecording.Dispose();
                s_driverRecording = null;
                return;
            }

            CrossPlatform.CreateFolderIfNotExist(DriverRecordingsPath);
            string file = Path.Combine(DriverRecordingsPath, $"wifi-devices-{DateTime.UtcNow:yyyyMMdd-HHmmss-fff}.jsonl");
            s_driverRecording = new StreamWriter(file) { AutoFlush = true };
            WifiManager.MotionEngineListener.onPacketReceived += RecordDriverPacket;
        }
    }

    private static void RecordDriverPacket(IPEndPoint sender, JObject packet)
    {
        var line = new JObject { ["time"] = DateTime.UtcNow, ["sender"] = sender.ToString(), ["packet"] = packet };
        lock (s_driverRecordingLock)
        {
            s_driverRecording?.WriteLine(line.ToString(Formatting.None));
        }
    }

    public static void OpenStudioLogFilesFolder()
    {
        CrossPlatform.CreateFolderIfNotExist(LogFilePath);
        CrossPlatform.OpenFolder(LogFilePath);
    }
}
