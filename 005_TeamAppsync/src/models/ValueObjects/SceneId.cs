/*
 * A scene identifier; it hashes and compares by its type together with its string.
 */
namespace GarmeDor.models.ValueObjects
{
    public class SceneId : StringValueObject
    {
        public SceneId(string value) : base(value)
        {
        }
    }
}
