using Newtonsoft.Json;

namespace Entities.Animation.Constraints
{
    /// <summary>Marks a layer whose motion comes from Smartsuit Pro body capture.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class SmartsuitProConstraint : BaseConstraint
    {
    }
}
