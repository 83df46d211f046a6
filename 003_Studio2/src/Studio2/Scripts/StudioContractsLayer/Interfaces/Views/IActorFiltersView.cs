using Studio2.Scripts.StudioApplicationLayer.Presenters.SceneViewPresenters.Filters;

namespace Studio2.Scripts.StudioContractsLayer.Interfaces.Views
{
    /// <summary>The actor-filters section as its presenter drives it.</summary>
    public interface IActorFiltersView
    {
        void SetActorFiltersData(ActorFiltersData data);
    }
}
