using System;
using System.Collections.Generic;
using System.Linq;
using Entities.Animation.Constraints;
using Newtonsoft.Json;

namespace Entities.Animation.Actions
{
    /// <summary>What a layer plays: its curves and the constraints (filters) applied to them.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class AnimationAction
    {
        [JsonProperty("curves")]
        public readonly CurveSet baseFCurves = new CurveSet();

        [JsonProperty("constraints", ItemTypeNameHandling = TypeNameHandling.Auto)]
        public readonly List<BaseConstraint> constraints = new List<BaseConstraint>();

        public T GetFirstConstraintByType<T>() where T : BaseConstraint => constraints.OfType<T>().FirstOrDefault();

        public BaseConstraint GetFirstConstraintByType(Type type) => constraints.FirstOrDefault(type.IsInstanceOfType);
    }
}
