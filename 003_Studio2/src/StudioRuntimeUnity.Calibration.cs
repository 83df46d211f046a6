using System;
using System.Threading.Tasks;
using Entities.Components;
using EntityTypes.CommandApiTypes;
using StudioRuntimes;

/// <summary>Calibrating an actor of an open scene to its paired devices.</summary>
public partial class StudioRuntimeUnity
{
    /// <summary>Calibrates the actor of the scene to the pose its paired devices read now.</summary>
    public static Task CalibrateActor(IStudioScene scene, NewtonComponent newton, CommandAPICalibrationInput input)
    {
        if (newton.entity?.world != scene.world)
            throw new InvalidOperationException($"{newton.entity?.name} is not in scene {scene.sceneId}");

        newton.Calibrate();
        return Task.CompletedTask;
    }
}
