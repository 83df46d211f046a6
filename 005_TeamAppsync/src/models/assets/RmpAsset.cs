/*
 * A backend asset record tied to a scene, whose type is read from the asset_type JSON field.
 */
using GarmeDor.models.ValueObjects;
using Newtonsoft.Json;

namespace GarmeDor.models.assets
{
    public class RmpAsset : RmpAssetBase
    {
        public AssetId asset_id { get; set; }
        public SceneId scene_id { get; set; }

        [JsonProperty("asset_type")]
        public RmpAssetType AssetType { get; set; }
    }
}
