/*
 * An asset identifier; the base constructor rejects a null or empty value.
 */
namespace GarmeDor.models.ValueObjects
{
    public class AssetId : StringValueObject
    {
        public AssetId(string value) : base(value)
        {
        }
    }
}
