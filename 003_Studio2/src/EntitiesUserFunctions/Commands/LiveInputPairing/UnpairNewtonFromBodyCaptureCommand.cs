/*
 * Clears the actor's Suit pairing by passing a null live action; Undo restores whatever was paired
 * before.
 */
using Entities.Animation;
using Entities.Components;
using Entities.Persistence;

namespace EntitiesUserFunctions.Commands.LiveInputPairing
{
    public class UnpairNewtonFromBodyCaptureCommand : NewtonPairingCommand
    {
        public UnpairNewtonFromBodyCaptureCommand(World world, NewtonComponent newton) : base(world, newton, LayerRole.Suit, null)
        {
        }
    }
}
