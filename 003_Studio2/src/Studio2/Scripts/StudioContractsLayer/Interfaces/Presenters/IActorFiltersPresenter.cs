using System;

namespace Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters
{
    /// <summary>The requests the actor-filters section hands to its presenter for the selected actor's active clip.</summary>
    public interface IActorFiltersPresenter : IDisposable
    {
        void SetUpPresenterData();
        void RequestSetLocomotionFilter(bool enableFilter);
        void RequestSetElevationTracking(bool enable);
        void RequestUpdateStepHeight(float stepHeight);
        void RequestCommitStepHeight(float stepHeight);
        void RequestSetTreadmillFilter(bool enableFilter);
        void RequestSetToeBendFilter(bool enableFilter);
        void RequestSetKneePopFilter(bool enableFilter);
        void RequestSetHandsSmoothingFilter(bool enableFilter);
    }
}
