/*
 * Plan tiers; each member's Description attribute holds the tier's readable name.
 */
using System.ComponentModel;

namespace GarmeDor.models
{
    public enum RmpPlanType
    {
        [Description("Free plan")] free,
        [Description("Starter plan")] starter,
        [Description("Pro plan")] pro,
        [Description("Enterprise plan")] enterprise
    }
}
