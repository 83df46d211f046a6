using UnityEngine;
using Logger = Entities.Abstractions.Helper.Logger;

/// <summary>
/// The program's runtime: services and state shared by the whole studio. Each area adds its members in its own
/// partial file (StudioRuntimeUnity.&lt;Area&gt;.cs).
/// </summary>
public partial class StudioRuntimeUnity : MonoBehaviour
{
    private static string s_persistentDataPath;

    /// <summary>
    /// Folder where the program keeps its files between runs: the environment's folder that Initialize is given, and
    /// Unity's persistent data folder until then.
    /// </summary>
    public static string persistentDataPath
    {
        get => s_persistentDataPath ?? Application.persistentDataPath;
        private set => s_persistentDataPath = value;
    }

    /// <summary>Folder of the program's log files.</summary>
    public static string LogFilePath => Logger.LogFolder;
}
