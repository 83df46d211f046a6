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
    }
}
