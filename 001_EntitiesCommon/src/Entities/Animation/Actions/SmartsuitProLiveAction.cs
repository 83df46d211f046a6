using Entities.Animation.Actions.LiveActions;

namespace Entities.Animation.Actions
{
    /// <summary>Live input of a Smartsuit Pro: a body capture whose frames the studio solves onto the actor.</summary>
    public class SmartsuitProLiveAction : BodyCaptureLiveAction
    {
        public SmartsuitProLiveAction(string name, string deviceId, Entity liveInputEntity) : base(name, deviceId, liveInputEntity)
        {
            onFrameReceived += (_, frame) => solverRate.RegisterFrame(frame.time);
        }

        /// <summary>How many of the suit's frames the solver applied (the diagnostics' CPU solver health).</summary>
        public ProcessRate solverRate { get; } = new ProcessRate();
    }
}
