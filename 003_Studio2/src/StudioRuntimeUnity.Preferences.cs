using System.IO;
using DeviceLibrary.Helpers;
using Studio2.Scripts.Managers;
using UnityEngine;

/// <summary>
/// The user's preferences, kept in a JSON file under the persistent data path.
/// </summary>
public partial class StudioRuntimeUnity
{
    public static StudioPlayerPrefs playerPrefs;

    /// <summary>
    /// Loads the preferences file (or creates it) and fills the defaults it lacks, the Coil Pro firmware shipped with
    /// the program being the first one known.
    /// </summary>
    public static void LoadPlayerPrefs()
    {
        playerPrefs = StudioPlayerPrefs.LoadFromFile();
        string firmwareFolder = Path.Combine(Application.streamingAssetsPath, "Firmware");
        playerPrefs.SetMissingDefaultValues(DeviceLibraryHelper.GetLatestAvailableCoilFirmwareVersion(firmwareFolder));
    }
}
