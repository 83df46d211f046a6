using GarmeDor.models.ValueObjects;

namespace GarmeDor.models
{
    public class RmpProject : RmpAssetBase
    {
        public ProjectId project_id { get; set; }
        public bool is_sample { get; set; }

        /// <summary>Sample projects are shown to every team but belong to none: nothing can be added to them.</summary>
        public bool IsUserModifiable()
        {
            return !is_sample && !is_deleted;
        }
    }
}
