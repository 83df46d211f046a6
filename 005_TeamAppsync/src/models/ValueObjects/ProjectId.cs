/*
 * A project identifier; ToString and JSON both give back its plain string.
 */
namespace GarmeDor.models.ValueObjects
{
    public class ProjectId : StringValueObject
    {
        public ProjectId(string value) : base(value)
        {
        }
    }
}
