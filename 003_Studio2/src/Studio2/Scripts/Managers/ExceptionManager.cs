/*
 * Keeps a dictionary of crash-report metadata and pushes it to Unity's CrashReportHandler every
 * time an entry is added, changed or removed. The entries cover the environment, an editor flag,
 * user, team, project and scene. The constructor subscribes to scene load/unload and
 * selected-project changes, and Dispose removes those same handlers. Each change sends every
 * stored entry again, not just the one that changed.
 */
using System;
using System.Collections.Generic;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using StudioRuntimes;
using StudioRuntimes.Managers;
using UnityEngine;
using UnityEngine.CrashReportHandler;

namespace Studio2.Scripts.Managers
{
    public class ExceptionManager : IDisposable
    {
        private readonly ISceneManager _sceneManager;
        private readonly EventVariable<RmpProject> _selectedProject;
        private readonly Dictionary<string, string> _userReportMetaData = new();

        public ExceptionManager(ISceneManager sceneManager, EventVariable<RmpProject> selectedProjectEventVariable)
        {
            // Put straight into the dictionary without being sent; the AddCustomMetadata call at
            // the end of the constructor pushes it along with every other entry.
            _userReportMetaData.Add("environment", Studio2Environment.environment.ToString());
            _sceneManager = sceneManager;
            sceneManager.onSceneLoaded += SceneManager_onSceneLoaded;
            sceneManager.onSceneUnloaded += SceneManager_onSceneUnloaded;
            _selectedProject = selectedProjectEventVariable;
            _selectedProject.onValueChanged += SelectedProject_onValueChanged;
            AddCustomMetadata("unity_editor", "false");
        }

        public void Dispose()
        {
            _sceneManager.onSceneLoaded -= SceneManager_onSceneLoaded;
            _sceneManager.onSceneUnloaded -= SceneManager_onSceneUnloaded;
            _selectedProject.onValueChanged -= SelectedProject_onValueChanged;
        }

        /// <summary>
        /// A null userId stores a null value under the key instead of removing it.
        /// </summary>
        public void UpdateLoggedInUserID(UserId userId)
        {
            AddCustomMetadata("studioUserId", userId?.Value);
        }

        public void UpdateSelectedTeamID(TeamId teamId)
        {
            AddCustomMetadata("teamId", teamId?.Value);
        }

        /// <summary>
        /// A null project removes the projectId key. A project whose project_id is null stores null
        /// instead.
        /// </summary>
        private void SelectedProject_onValueChanged(object sender, RmpProject e)
        {
            if (e == null)
            {
                RemoveCustomMetadata("projectId");
                return;
            }
            AddCustomMetadata("projectId", e.project_id?.Value);
        }

        private void SceneManager_onSceneLoaded(object sender, IStudioScene e)
        {
            // The id comes from the scene manager's active scene, not from the event argument.
            AddCustomMetadata("sceneId", _sceneManager.activeSceneId?.Value);
        }

        private void SceneManager_onSceneUnloaded(object sender, string e)
        {
            RemoveCustomMetadata("sceneId");
        }

        private void AddCustomMetadata(string key, string value)
        {
            // Overwrites an existing key, so repeated updates keep one entry per key.
            if (_userReportMetaData.ContainsKey(key))
            {
                _userReportMetaData[key] = value;
            }
            else
            {
                _userReportMetaData.Add(key, value);
            }

            UpdateCustomMetadata();
        }

        private void RemoveCustomMetadata(string key)
        {
            // A missing key is ignored, but the remaining entries are still sent again.
            if (_userReportMetaData.ContainsKey(key))
            {
                _userReportMetaData.Remove(key);
            }

            UpdateCustomMetadata();
        }

        private void UpdateCustomMetadata()
        {
            foreach (KeyValuePair<string, string> keyValuePair in _userReportMetaData)
            {
                CrashReportHandler.SetUserMetadata(keyValuePair.Key, keyValuePair.Value);
            }
        }
    }
}
