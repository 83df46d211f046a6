/*
 * A user identifier; a null or empty JSON string reads back as null.
 */
namespace GarmeDor.models.ValueObjects
{
    public class UserId : StringValueObject
    {
        public UserId(string value) : base(value)
        {
        }
    }
}
