using System;

namespace StudioRuntimes.Exceptions
{
    /// <summary>Thrown when an action needs an entitlement the selected team's plan does not give.</summary>
    public class EntitlementAccessViolationException : Exception
    {
        public EntitlementAccessViolationException(string entitlement)
            : base($"The selected team's plan does not give access to {entitlement}")
        {
        }
    }
}
