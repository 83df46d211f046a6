/*
 * The deployment stages authentication can target, from development through production.
 */
namespace GarmeDor.models.auth
{
    public enum AuthEnvironment
    {
        Development,
        DevRelease,
        Staging,
        Production
    }
}
