/*
 * Clears the actor's FaceCapture pairing by passing a null live action; Undo restores whatever was
 * paired before.
 */
using Entities.Animation;
using Entities.Components;
using Entities.Persistence;

namespace EntitiesUserFunctions.Commands.LiveInputPairing
{
    public class UnpairNewtonFromFaceCaptureCommand : NewtonPairingCommand
    {
        public UnpairNewtonFromFaceCaptureCommand(World world, NewtonComponent newton) : base(world, newton, LayerRole.FaceCapture, null)
        {
        }
    }
}
