using Entities.Components.LiveInput;

namespace EntitiesUserFunctions.Interfaces
{
    /// <summary>A command that pairs an input device to an actor.</summary>
    public interface IPairInputDeviceCommand : ICommand
    {
        BaseLiveInputComponent LiveInputComponent { get; }
    }
}
