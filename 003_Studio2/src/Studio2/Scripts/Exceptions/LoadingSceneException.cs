using System;
using System.Collections.Generic;
using GarmeDor.models.ValueObjects;
using Studio2.Scripts.UI.MessageBox;

namespace Studio2.Scripts.Exceptions
{
    /// <summary>A scene could not be opened; shown under <see cref="ErrorCode.LOADING_SCENE_FAILED"/> with the scene's id.</summary>
    public class LoadingSceneException : ErrorCodeException
    {
        public LoadingSceneException(SceneId sceneId, Exception innerException)
            : base(ErrorCode.LOADING_SCENE_FAILED, innerException, new Dictionary<string, object> { { "scene_id", sceneId?.Value } })
        {
        }
    }
}
