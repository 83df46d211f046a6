namespace Entities.Components.Locomotion
{
    /// <summary>An actor's locomotion state: the analysis of its feet's gait.</summary>
    public class LocomotionComponent
    {
        public LocomotionComponent(NewtonComponent newton)
        {
            footGaitAnalyzerComponent = new BipedGaitContainerComponent(newton);
        }

        public BipedGaitContainerComponent footGaitAnalyzerComponent { get; }
    }
}
