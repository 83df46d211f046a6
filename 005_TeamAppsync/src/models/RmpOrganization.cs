/*
 * A publisher reduced to two strings: its id and its name.
 */
namespace GarmeDor.models
{
    /// <summary>A motion-library publisher.</summary>
    public class RmpOrganization
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}
