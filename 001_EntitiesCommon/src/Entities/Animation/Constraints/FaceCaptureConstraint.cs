using Newtonsoft.Json;

namespace Entities.Animation.Constraints
{
    /// <summary>Marks a layer whose motion comes from face capture.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class FaceCaptureConstraint : BaseConstraint
    {
    }
}
