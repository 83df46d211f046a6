using System;
using Assets.Studio2.Scripts.Views.SceneView;
using Entities;

namespace Assets.Studio2.Scripts.Views.Entities3DView
{
    /// <summary>
    /// A request that the 3D view's camera follow an outliner item (its entity), or stop following (item null).
    /// </summary>
    public class RequestCameraFollowArgs : EventArgs
    {
        public ISceneOutlinerItem SceneItemToFollow { get; }
        public Entity EntityToFollow { get; }

        public RequestCameraFollowArgs(ISceneOutlinerItem sceneItemToFollow, Entity entityToFollow)
        {
            SceneItemToFollow = sceneItemToFollow;
            EntityToFollow = entityToFollow;
        }
    }
}
