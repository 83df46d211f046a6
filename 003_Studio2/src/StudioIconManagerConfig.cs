/*
 * Declares the core icon sets. Connection-type sprites and per-device sprites are grouped under
 * device icons. Sync-status, folder and playback sprites are keyed by an enum or a bool.
 */
using System;
using DeviceLibrary;
using StudioRuntimes.Managers;
using UnityEngine;

/// <summary>
/// The icon sets of <see cref="StudioIconManager"/>, filled in the scene. Other areas add their sets in partial
/// files StudioIconManagerConfig.&lt;Area&gt;.cs.
/// </summary>
[Serializable]
public partial class StudioIconManagerConfig
{
    /// <summary>
    /// The nested types must be Serializable for Unity to show and save them as fields of the
    /// config.
    /// </summary>
    [Serializable]
    public class DeviceConnectivityIcons
    {
        public Sprite usbConnection;
        public Sprite wifiConnection;
    }

    [Serializable]
    public class DeviceIcons
    {
        /// <summary>
        /// Every set is created by its initializer, so each one starts non-null before the scene
        /// assigns sprites.
        /// </summary>
        public DeviceConnectivityIcons deviceConnectivityIcons = new DeviceConnectivityIcons();
        /// <summary>
        /// These three dictionaries map each concrete input device to a sprite, one dictionary per
        /// display size.
        /// </summary>
        public SerializedDictionary<InputDevices, Sprite> inputDeviceIconsExtraSmall = new SerializedDictionary<InputDevices, Sprite>();
        public SerializedDictionary<InputDevices, Sprite> inputDeviceIconsSmall = new SerializedDictionary<InputDevices, Sprite>();
        public SerializedDictionary<InputDevices, Sprite> inputDeviceIconsLarge = new SerializedDictionary<InputDevices, Sprite>();
        /// <summary>
        /// These three dictionaries hold the same three sizes, but keyed by device category instead
        /// of by individual device.
        /// </summary>
        public SerializedDictionary<InputDeviceTypes, Sprite> inputDeviceTypeIconsExtraSmall = new SerializedDictionary<InputDeviceTypes, Sprite>();
        public SerializedDictionary<InputDeviceTypes, Sprite> inputDeviceTypeIconsSmall = new SerializedDictionary<InputDeviceTypes, Sprite>();
        public SerializedDictionary<InputDeviceTypes, Sprite> inputDeviceTypeIconsLarge = new SerializedDictionary<InputDeviceTypes, Sprite>();
    }

    /// <summary>
    /// A single sprite that is not tied to any key.
    /// </summary>
    public Sprite defaultSprite;
    public DeviceIcons deviceIcons = new DeviceIcons();
    /// <summary>
    /// Holds one sprite per SyncStatus value.
    /// </summary>
    public SerializedDictionary<SyncStatus, Sprite> connectionStatusIcons = new SerializedDictionary<SyncStatus, Sprite>();

    /// <summary>Folder icon by whether the folder holds clips.</summary>
    public SerializedDictionary<bool, Sprite> folderIcons = new SerializedDictionary<bool, Sprite>();

    /// <summary>Play/pause button icon by whether playback is running.</summary>
    public SerializedDictionary<bool, Sprite> playbackButtons = new SerializedDictionary<bool, Sprite>();
}
