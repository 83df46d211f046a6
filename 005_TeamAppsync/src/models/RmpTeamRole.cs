/*
 * Roles a license can carry, declared from viewer up to owner.
 */
namespace GarmeDor.models
{
    public enum RmpTeamRole
    {
        viewer,
        member,
        creator,
        billing_admin,
        owner
    }
}
