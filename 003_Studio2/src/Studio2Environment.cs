/*
 * Holds the process-wide auth environment, which defaults to Production. Settings can override it
 * once through "DebugSettings.Environment", but only before anything has read environment.
 */
using System;
using GarmeDor.models.auth;
using Jalvorix.Configuration;

public static class Studio2Environment
{
    private static Lazy<AuthEnvironment> s_lazyEnvironment = new(() => AuthEnvironment.Production);

    public static AuthEnvironment environment => s_lazyEnvironment.Value;

    public static void ConfigureStudioEnvironment(this ISettings settings, bool throwIfCreated = true)
    {
        // Once read, the value is fixed. Calling again throws, or returns quietly when
        // throwIfCreated is false.
        if (s_lazyEnvironment.IsValueCreated)
        {
            if (throwIfCreated)
            {
                throw new InvalidOperationException("Environment already created");
            }

            return;
        }

        // A missing or unparseable value keeps Production.
        if (Enum.TryParse(settings.GetValue<string>("DebugSettings.Environment"),
                out AuthEnvironment environment))
        {
            s_lazyEnvironment = new Lazy<AuthEnvironment>(() => environment);
        }
    }
}
