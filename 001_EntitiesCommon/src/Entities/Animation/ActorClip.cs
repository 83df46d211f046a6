using System.Linq;
using Entities.Animation.Constraints;
using Entities.Animation.Layers;
using Newtonsoft.Json;

namespace Entities.Animation
{
    /// <summary>A clip of an actor (a Newton): body, left hand, right hand and face layers.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ActorClip : AnimationClip, IActorClip
    {
        public ActorClip() : this("Clip")
        {
        }

        public ActorClip(string name) : base(name)
        {
        }

        /// <summary>True for the clip that shows live input rather than a recording.</summary>
        [JsonProperty]
        public bool IsLiveClip { get; set; }

        public static LayerRole GetLayerRole(BaseLayer layer) => layer.role;

        public BaseLayer GetLayer(LayerRole role) => GetLayers().FirstOrDefault(l => l.role == role);

        public BaseLayer GetBodyLayer() => GetLayer(LayerRole.Suit);
        public BaseLayer GetSmartsuitProLayer() => GetBodyLayer();
        public bool HasLeftHandLayer() => GetLeftHandLayer() != null;
        public BaseLayer GetLeftHandLayer() => GetLayer(LayerRole.GloveL);
        public bool HasRightHandLayer() => GetRightHandLayer() != null;
        public BaseLayer GetRightHandLayer() => GetLayer(LayerRole.GloveR);
        public bool HasFaceLayer() => GetFaceLayer() != null;
        public BaseLayer GetFaceLayer() => GetLayer(LayerRole.FaceCapture);

        public Entity GetLeftHandLayerEntity() => GetLeftHandLayer()?.target.component?.entity;
        public Entity GetRightHandLayerEntity() => GetRightHandLayer()?.target.component?.entity;

        public bool TryGetMainTargetEntity(ref Entity entity)
        {
            if (!TryGetMainTargetEntity(out Entity target))
                return false;

            entity = target;
            return true;
        }

        public bool TryGetLocomotionConstraint(out LocomotionConstraint constraint)
        {
            constraint = GetBodyLayer()?.action.GetFirstConstraintByType<LocomotionConstraint>();
            return constraint != null;
        }

        public bool IsLocomotionActive() => TryGetLocomotionConstraint(out var locomotion) && locomotion.enabled;
    }
}
