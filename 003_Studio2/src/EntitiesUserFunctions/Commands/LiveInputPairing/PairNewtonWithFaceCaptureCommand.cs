/*
 * Pairs an actor's FaceCapture role with the live action found by the component's device id, and
 * keeps the component so callers can see which device was paired.
 */
using Entities.Animation;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Persistence;
using EntitiesUserFunctions.Interfaces;

namespace EntitiesUserFunctions.Commands.LiveInputPairing
{
    public class PairNewtonWithFaceCaptureCommand : NewtonPairingCommand, IPairInputDeviceCommand
    {
        public PairNewtonWithFaceCaptureCommand(World world, NewtonComponent newton, FaceCaptureComponent component)
            : base(world, newton, LayerRole.FaceCapture, FindLiveAction(world, component.DeviceID))
        {
            LiveInputComponent = component;
        }

        public BaseLiveInputComponent LiveInputComponent { get; }
    }
}
