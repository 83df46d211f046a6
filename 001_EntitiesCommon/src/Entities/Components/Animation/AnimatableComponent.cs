using Entities.Animation.AnimatablePaths;
using Entities.Helper.Enums;
using Newtonsoft.Json;

namespace Entities.Components.Animation
{
    /// <summary>Marks an entity that clips can animate (an actor or a character) and holds how it is shown.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class AnimatableComponent : EntityComponent
    {
        [JsonProperty("visibility")]
        private EntityVisibilityState _entityVisibilityState = EntityVisibilityState.Visible;

        [JsonProperty("meshVisibility")]
        private MeshVisibilityState _humanoidMeshVisibilityState = MeshVisibilityState.Mesh;

        public EntityVisibilityState entityVisibilityState
        {
            get => _entityVisibilityState;
            set => SetValue(ref _entityVisibilityState, value);
        }

        public MeshVisibilityState HumanoidMeshVisibilityState
        {
            get => _humanoidMeshVisibilityState;
            set => SetValue(ref _humanoidMeshVisibilityState, value);
        }

        public bool IsVisible => _entityVisibilityState != EntityVisibilityState.Hidden;

        /// <summary>The path of a property of a component of this animatable's skeleton, for finding its curve.</summary>
        public AnimatablePath GetPathForAnimationAttributeInComponentByPropertyName(EntityComponent component, string propertyName) =>
            new AnimatablePath(component.entity == entity ? string.Empty : component.entity?.name, propertyName);

        public AnimatablePath ResolvePath(string path) => AnimatablePath.Parse(path);
    }
}
