/*
 * Pairs an actor's GloveR or GloveL role, chosen by the component's IsRight, with the live action
 * found by its device id, and exposes the component as the paired device.
 */
using Entities.Animation;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Persistence;
using EntitiesUserFunctions.Interfaces;

namespace EntitiesUserFunctions.Commands.LiveInputPairing
{
    public class PairNewtonWithSmartglovesCommand : NewtonPairingCommand, IPairInputDeviceCommand
    {
        public PairNewtonWithSmartglovesCommand(World world, NewtonComponent newton, SmartglovesComponent component)
            : base(world, newton, component.IsRight ? LayerRole.GloveR : LayerRole.GloveL, FindLiveAction(world, component.DeviceID))
        {
            LiveInputComponent = component;
        }

        public BaseLiveInputComponent LiveInputComponent { get; }
    }
}
