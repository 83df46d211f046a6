/*
 * Holds the default auth environment as a const, which is inlined into callers at compile time.
 */
using GarmeDor.models.auth;

public static class Studio2EnvironmentDefaults
{
	public const AuthEnvironment DEFAULT_ENVIRONMENT = AuthEnvironment.Production;
}
