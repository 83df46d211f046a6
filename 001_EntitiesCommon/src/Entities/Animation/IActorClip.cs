/*
 * Declares what an actor clip offers beyond playing: its body, hand and face layers, filter checks
 * per part, the locomotion state, the treadmill and toe-bend constraint status, and a
 * change-request event.
 */
using System;
using Entities.Animation.ClipPlayer;
using Entities.Animation.Layers;
using Entities.Components.LiveInput;

namespace Entities.Animation
{
    /// <summary>A clip of an actor: a body layer and optional hand and face layers.</summary>
    public interface IActorClip : IClipPlayer
    {
        BaseLayer GetBodyLayer();
        /// <summary>
        /// The hand and face layers are optional, so each getter has a matching Has check.
        /// </summary>
        bool HasLeftHandLayer();
        BaseLayer GetLeftHandLayer();
        bool HasRightHandLayer();
        BaseLayer GetRightHandLayer();
        bool HasFaceLayer();
        BaseLayer GetFaceLayer();
        bool IsLiveClip();
        bool TryGetMainTargetEntity(ref Entity entity);
        event EventHandler<ChangeRequestEventArgs> onChangeRequested;
        bool HasBodyFilters();
        bool HasHandsFilters();
        bool HasFaceFilters();
        LocomotionData GetLocomotionData();
        bool TryGetIsSnapSpaceActive(out bool isActive);
        bool IsLocomotionActive();
        bool IsTreadmillActive();
        bool IsToeBendActive();
        /// <summary>
        /// Availability and the enabled state come back separately through the out parameters.
        /// </summary>
        void GetTreadmillConstraintStatus(out bool isAvailable, out bool isEnabled);
        void GetToeBendConstraintStatus(out bool isAvailable, out bool isEnabled);
        bool IsCoilProAttached(out CoilProComponent coilPro);
    }
}
