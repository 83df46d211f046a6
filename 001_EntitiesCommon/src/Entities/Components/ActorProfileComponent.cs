using System.Collections.Generic;
using System.Numerics;
using Entities.Helper;
using Newtonsoft.Json;

namespace Entities.Components
{
    /// <summary>An actor's profile: its colour and body measurements, which size its skeleton.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ActorProfileComponent : EntityComponent, IHaveActorDimensions
    {
        [JsonProperty("color")]
        private EntityTypes.Color.Color _color = new EntityTypes.Color.Color(0.2f, 0.6f, 1f);

        [JsonProperty("measurements")]
        private Dictionary<ActorProfileHelper.Dimension, float> _measurements = ActorProfileHelper.CreateDefaultMeasurements();

        private bool _isEditProfileMode;

        /// <summary>True while the profile panel edits this actor; turning it on keeps the profile as it was in <see cref="profileBeforeEdit"/>.</summary>
        public bool IsEditProfileMode
        {
            get => _isEditProfileMode;
            set
            {
                if (value && !_isEditProfileMode)
                    profileBeforeEdit = new ActorProfileData(this);
                _isEditProfileMode = value;
            }
        }

        /// <summary>The profile as it was when the last edit began (the panel applies its edits live), until a saved edit takes it.</summary>
        public ActorProfileData profileBeforeEdit { get; set; }

        public EntityTypes.Color.Color color
        {
            get => _color;
            set => SetValue(ref _color, value);
        }

        public IReadOnlyDictionary<ActorProfileHelper.Dimension, float> measurements => _measurements;

        public float GetDimensionValue(ActorProfileHelper.Dimension dimension, out bool isAutoset) =>
            ActorProfileHelper.GetValue(_measurements, dimension, out isAutoset);

        public void GetMinimumMaximum(ActorProfileHelper.Dimension dimension, out float min, out float max) =>
            ActorProfileHelper.GetMinimumMaximum(dimension, out min, out max);

        public void SetDimension(ActorProfileHelper.Dimension dimension, float value)
        {
            _measurements[dimension] = value;
            NotifyChanged(nameof(measurements), measurements);
        }

        internal void SetMeasurements(Dictionary<ActorProfileHelper.Dimension, float> measurements)
        {
            _measurements = measurements;
            NotifyChanged(nameof(measurements), this.measurements);
        }

        public void SetFromActorProfileData(ActorProfileData data)
        {
            if (entity != null && !string.IsNullOrEmpty(data.Name))
                entity.Rename(data.Name);
            color = data.Color;
            SetMeasurements(new Dictionary<ActorProfileHelper.Dimension, float>(data.Measurements));
            ApplyProfileToSkeleton();
        }

        /// <summary>Scales the actor's skeleton (made for the default height) to the profile's height.</summary>
        public void ApplyProfileToSkeleton()
        {
            if (entity == null)
                return;

            var height = System.Math.Abs(GetDimensionValue(ActorProfileHelper.Dimension.Height, out _));
            entity.transform.localScale = Vector3.One * (height / ActorProfileHelper.DefaultHeight);
        }
    }
}
