using System;
using System.IO;
using Entities.Persistence;
using GarmeDor.models.ValueObjects;

namespace StudioRuntimes.Managers
{
    /// <summary>
    /// Keeps the active scene. A scene's world is loaded from its file in the scenes folder when there is one,
    /// else the scene starts with an empty world.
    /// </summary>
    public class StudioSceneManager : ISceneManager
    {
        public const string WorldFileExtension = ".entities";

        private readonly object _lock = new object();
        private readonly string _scenesFolder;
        private IStudioScene _activeScene;

        public StudioSceneManager(string scenesFolder)
        {
            _scenesFolder = scenesFolder;
        }

        public event EventHandler<IStudioScene> onSceneLoaded;
        public event EventHandler<string> onSceneUnloaded;

        public SceneId activeSceneId => GetActiveIStudioScene()?.sceneId;

        public IStudioScene GetActiveIStudioScene()
        {
            lock (_lock)
                return _activeScene;
        }

        public string GetWorldFilePath(SceneId sceneId) => Path.Combine(_scenesFolder, sceneId.Value + WorldFileExtension);

        /// <summary>Closes the active scene, if any, and opens the given one.</summary>
        public IStudioScene OpenScene(SceneId sceneId, ProjectId projectId, string sceneName)
        {
            var path = GetWorldFilePath(sceneId);
            var world = File.Exists(path) ? Serializer.WorldSerializer.LoadWorldResource(path) : new World(sceneName);
            world.Name ??= sceneName;

            CloseActiveScene();
            var scene = new StudioScene(sceneId, projectId, world);
            lock (_lock)
                _activeScene = scene;

            onSceneLoaded?.Invoke(this, scene);
            return scene;
        }

        /// <summary>Writes the active scene's world to its file in the scenes folder.</summary>
        public void SaveActiveScene()
        {
            var scene = GetActiveIStudioScene() ?? throw new InvalidOperationException("No scene is open.");
            Serializer.WorldSerializer.SaveWorldResource(GetWorldFilePath(scene.sceneId), scene.world);
        }

        public void CloseScene(SceneId sceneId)
        {
            if (sceneId != null && sceneId == activeSceneId)
                CloseActiveScene();
        }

        public void CloseActiveScene()
        {
            IStudioScene closed;
            lock (_lock)
            {
                closed = _activeScene;
                _activeScene = null;
            }

            if (closed == null)
                return;

            closed.worldAnimatorController.Pause();
            onSceneUnloaded?.Invoke(this, closed.sceneId.Value);
        }
    }
}
