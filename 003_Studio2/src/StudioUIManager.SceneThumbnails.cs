using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using UnityEngine;

/// <summary>The thumbnails of scenes shown on the dashboard tiles, kept per scene as they are taken.</summary>
public static partial class StudioUIManager
{
    private static readonly ConcurrentDictionary<SceneId, Texture2D> _sceneThumbnails = new ConcurrentDictionary<SceneId, Texture2D>();

    /// <summary>Raised with the scene's id when its thumbnail has been replaced.</summary>
    public static event EventHandler<SceneId> onSceneThumbnailUpdated;

    /// <summary>The scene's thumbnail, or null while none has been taken.</summary>
    public static Task<Texture2D> GetSceneThumbnail(RmpScene scene)
    {
        return Task.FromResult(_sceneThumbnails.TryGetValue(scene.scene_id, out var thumbnail) ? thumbnail : null);
    }

    public static void SetSceneThumbnail(SceneId sceneId, Texture2D thumbnail)
    {
        _sceneThumbnails[sceneId] = thumbnail;
        onSceneThumbnailUpdated?.Invoke(null, sceneId);
    }
}
