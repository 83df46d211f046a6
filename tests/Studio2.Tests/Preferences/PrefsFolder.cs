/*
 * Points the persistent data path, through the environment variable that Application reads, at a
 * temporary folder unique to each instance. Disposing points it back at the test run's shared path
 * and deletes the folder with all its contents.
 */
using System;
using System.IO;
using UnityEngine;

namespace Studio2.Tests.Preferences
{
    /// <summary>
    /// A fresh persistent data folder for the preferences file, removed again at the end.
    /// </summary>
    public sealed class PrefsFolder : IDisposable
    {
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "studio2-prefs-" + Guid.NewGuid().ToString("N"));

        public PrefsFolder()
        {
            Environment.SetEnvironmentVariable(Application.PersistentDataPathVariable, Path);
        }

        public string PrefsFile => System.IO.Path.Combine(StudioRuntimeUnity.persistentDataPath, "StudioPlayerPrefs.dat");

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(Application.PersistentDataPathVariable, TestRun.PersistentDataPath);
            // The constructor never creates the folder, so it exists only if something wrote
            // preferences into it.
            if (Directory.Exists(Path))
            {
                Directory.Delete(Path, true);
            }
        }
    }
}
