/*
 * Holds a detached copy of an actor profile's name, colour and measurements, built from explicit
 * values or from an ActorProfileComponent. It answers the same dimension queries as the component
 * through ActorProfileHelper. Unlike the component, its setters change only this object and notify
 * nobody.
 */
using System;
using System.Collections.Generic;
using Entities.Helper;
using Newtonsoft.Json;

namespace Entities.Components
{
    /// <summary>A copy of an actor profile: name, colour and measurements (for presets and for cancelling edits).</summary>
    public class ActorProfileData : IHaveActorDimensions
    {
        [JsonConstructor]
        public ActorProfileData(string name, EntityTypes.Color.Color color, Dictionary<ActorProfileHelper.Dimension, float> measurements)
        {
            Name = name;
            Color = color;
            // Copies the dictionary so later changes to the caller's one do not reach this data;
            // null gets the default measurements.
            Measurements = new Dictionary<ActorProfileHelper.Dimension, float>(measurements ?? ActorProfileHelper.CreateDefaultMeasurements());
        }

        /// <summary>
        /// Name is null when the component has no entity.
        /// </summary>
        public ActorProfileData(ActorProfileComponent component)
            : this(component.entity?.name, component.color, new Dictionary<ActorProfileHelper.Dimension, float>(component.measurements))
        {
        }

        public string Name { get; set; }

        public EntityTypes.Color.Color Color { get; set; }

        public Dictionary<ActorProfileHelper.Dimension, float> Measurements { get; private set; }

        /// <summary>
        /// Abs gives the magnitude when the height is stored negative as autoset.
        /// </summary>
        public float GetTotalHeight() => Math.Abs(GetDimensionValue(ActorProfileHelper.Dimension.Height, out bool _));

        public float GetDimensionValue(ActorProfileHelper.Dimension dimension, out bool isAutoset) =>
            ActorProfileHelper.GetValue(Measurements, dimension, out isAutoset);

        /// <summary>Whether the measurement is kept in this data, and its value.</summary>
        public bool GetDimensionValue(ActorProfileHelper.Dimension dimension, out float value) => Measurements.TryGetValue(dimension, out value);

        public void GetMinimumMaximum(ActorProfileHelper.Dimension dimension, out float min, out float max) =>
            ActorProfileHelper.GetMinimumMaximum(dimension, out min, out max);

        public void SetDimension(ActorProfileHelper.Dimension dimension, float value) => Measurements[dimension] = value;

        /// <summary>
        /// Keeps the given dictionary itself, not a copy.
        /// </summary>
        internal void SetMeasurements(Dictionary<ActorProfileHelper.Dimension, float> measurements) => Measurements = measurements;
    }
}
