/*
 * A folder identifier; it never equals another id type that holds the same text.
 */
namespace GarmeDor.models.ValueObjects
{
    public class FolderId : StringValueObject
    {
        public FolderId(string value) : base(value)
        {
        }
    }
}
