/*
 * One facet value as LoadFacets builds it: the category and raw value used for filtering, the text
 * shown (an organization's name for the organization facet) and how many hits have that value.
 */
namespace JalvorixSession.models
{
    public class MotionLibrarySearchParameter : IMotionLibrarySearchParameter
    {
        private readonly string _category;
        private readonly string _name;
        private readonly string _displayName;

        public long count { get; }

        public MotionLibrarySearchParameter(string category, string name, string displayName, long count)
        {
            _category = category;
            _name = name;
            _displayName = displayName;
            this.count = count;
        }

        public string GetFilterCategoryName() => _category;
        public string GetFilterParameterName() => _name;
        public string GetFilterParameterDisplayName() => _displayName;
    }
}
