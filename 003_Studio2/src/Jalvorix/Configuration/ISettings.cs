namespace Jalvorix.Configuration
{
    public interface ISettings
    {
        /// <summary>
        /// Value of a setting; the key names the nesting with dots or colons ("FeatureFlags.UseCrossSceneExports",
        /// "StudioUpdater:DisableVersionChecks"). Returns <paramref name="defaultValue"/> when the key is absent or its value
        /// cannot be read as <typeparamref name="T"/>.
        /// </summary>
        T GetValue<T>(string key, T defaultValue = default);
    }
}
