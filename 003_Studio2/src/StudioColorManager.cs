/*
 * Scene component that stores itself statically on Awake, so static helpers can return colors by
 * tag from its config's current theme. The last instance to awaken wins. config is null before any
 * Awake, while GetColor needs an awakened instance.
 */
using Studio2.Scripts.UI.ColorManagement;
using UnityEngine;

public class StudioColorManager : MonoBehaviour
{
    private static StudioColorManager instance;

    [SerializeField] private StudioColorManagerConfig _config;

    public static StudioColorManagerConfig config => instance?._config;

    private void Awake()
    {
        instance = this;
    }

    public static Color GetColor(UIColorTags tag) => instance._config.currentTheme.GetUIColor(tag);
    
    public static Color GetColor(StudioColorTags tag) => instance._config.currentTheme.GetStudioColor(tag);

    [System.Serializable]
    public class StudioColorManagerConfig
    {
        public ColorTheme currentTheme;
    }
}
