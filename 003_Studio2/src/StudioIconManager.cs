using UnityEngine;

/// <summary>
/// The scene's icon sets (<see cref="Config"/>): the sprites the UI shows for devices, sync states, folders,
/// playback and scene entries.
/// </summary>
public class StudioIconManager : MonoBehaviour
{
    private static StudioIconManager s_instance;

    [SerializeField] private StudioIconManagerConfig config = new StudioIconManagerConfig();

    public static StudioIconManagerConfig Config => s_instance != null ? s_instance.config : null;

    private void Awake()
    {
        s_instance = this;
    }
}
