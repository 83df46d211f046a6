using Entities.Animation.ClipPlayer;
using Entities.Animation.Layers;

namespace Entities.Animation
{
    /// <summary>A clip of an actor: a body layer and optional hand and face layers.</summary>
    public interface IActorClip : IClipPlayer
    {
        BaseLayer GetBodyLayer();
        bool HasLeftHandLayer();
        BaseLayer GetLeftHandLayer();
        bool HasRightHandLayer();
        BaseLayer GetRightHandLayer();
        bool HasFaceLayer();
        BaseLayer GetFaceLayer();
        bool IsLiveClip { get; }
        bool TryGetMainTargetEntity(ref Entity entity);
    }
}
