using Newtonsoft.Json;

namespace Entities.Animation.Constraints
{
    /// <summary>Marks a layer whose motion comes from Smartgloves hand capture.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class SmartglovesConstraint : BaseConstraint
    {
    }
}
