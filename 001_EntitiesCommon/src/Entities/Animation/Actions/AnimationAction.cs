/*
 * Persists an action's curves, constraints and animatable references with Json.NET opt-in
 * serialization. Constraints are stored with their runtime type name so that subclasses load back
 * as themselves. Animatables are kept as ComponentReference entries, and the animatables property
 * builds a fresh list that leaves out any whose component is null or not an AnimatableComponent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities.Animation.Constraints;
using Entities.Components.Animation;
using Entities.Persistence;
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

        [JsonProperty("animatables")]
        private readonly List<ComponentReference> _animatables = new List<ComponentReference>();

        /// <summary>The animatable entities (actor, character) this action animates.</summary>
        public List<AnimatableComponent> animatables => _animatables.Select(r => r.component as AnimatableComponent).Where(a => a != null).ToList();

        public void AddAnimatable(AnimatableComponent animatable) => _animatables.Add(new ComponentReference(animatable));

        /// <summary>
        /// Resolves every stored reference against the given world.
        /// </summary>
        internal void ResolveReferences(World world) => _animatables.ForEach(r => r.Resolve(world));

        public T GetFirstConstraintByType<T>() where T : BaseConstraint => constraints.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Subclasses of type also match, and the first one in list order wins.
        /// </summary>
        public BaseConstraint GetFirstConstraintByType(Type type) => constraints.FirstOrDefault(type.IsInstanceOfType);
    }
}
