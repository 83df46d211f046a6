using UnityEngine;
using Logger = Entities.Abstractions.Helper.Logger;

/// <summary>
/// The program's runtime: services and state shared by the whole studio. Each area adds its members in its own
/// partial file (StudioRuntimeUnity.&lt;Area&gt;.cs).
/// </summary>
public partial class StudioRuntimeUnity : MonoBehaviour
{
    /// <summary>Folder where the program keeps its files between runs.</summary>
    public static string persistentDataPath => Application.persistentDataPath;

    /// <summary>Folder of the program's log files.</summary>
    public static string LogFilePath => Logger.LogFolder;
}
