using System;
using GarmeDor.models.ValueObjects;

namespace StudioRuntimes.Managers
{
    /// <summary>Opens and closes scenes; at most one scene is active.</summary>
    public interface ISceneManager
    {
        /// <summary>Raised with the scene that was opened.</summary>
        event EventHandler<IStudioScene> onSceneLoaded;

        /// <summary>Raised with the id of the scene that was closed.</summary>
        event EventHandler<string> onSceneUnloaded;

        SceneId activeSceneId { get; }

        IStudioScene GetActiveIStudioScene();
    }
}
