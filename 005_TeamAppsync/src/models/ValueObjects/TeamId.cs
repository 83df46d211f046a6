/*
 * A team identifier, usable as a dictionary key through value equality.
 */
namespace GarmeDor.models.ValueObjects
{
    public class TeamId : StringValueObject
    {
        public TeamId(string value) : base(value)
        {
        }
    }
}
