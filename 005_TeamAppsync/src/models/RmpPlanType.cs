using System.ComponentModel;

namespace GarmeDor.models
{
    public enum RmpPlanType
    {
        [Description("Free")] free,
        [Description("Starter")] starter,
        [Description("Pro")] pro,
        [Description("Enterprise")] enterprise
    }
}
