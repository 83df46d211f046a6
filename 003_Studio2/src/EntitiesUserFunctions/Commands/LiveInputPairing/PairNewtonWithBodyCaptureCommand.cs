/*
 * Pairs an actor's Suit role with the live action found by the component's device id, and keeps
 * the component so callers can see which device was paired.
 */
using Entities.Animation;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Persistence;
using EntitiesUserFunctions.Interfaces;

namespace EntitiesUserFunctions.Commands.LiveInputPairing
{
    public class PairNewtonWithBodyCaptureCommand : NewtonPairingCommand, IPairInputDeviceCommand
    {
        public PairNewtonWithBodyCaptureCommand(World world, NewtonComponent newton, BaseLiveInputComponent component)
            : base(world, newton, LayerRole.Suit, FindLiveAction(world, component.DeviceID))
        {
            LiveInputComponent = component;
        }

        public BaseLiveInputComponent LiveInputComponent { get; }
    }
}
