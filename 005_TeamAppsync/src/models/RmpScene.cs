/*
 * A scene: the shared asset fields plus its own id and its project's id.
 */
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models
{
    public class RmpScene : RmpAssetBase
    {
        public SceneId scene_id { get; set; }
        public ProjectId project_id { get; set; }
    }
}
