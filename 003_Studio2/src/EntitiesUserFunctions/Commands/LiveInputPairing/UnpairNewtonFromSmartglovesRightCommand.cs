/*
 * Clears the actor's GloveR pairing by passing a null live action; Undo restores whatever was
 * paired before.
 */
using Entities.Animation;
using Entities.Components;
using Entities.Persistence;

namespace EntitiesUserFunctions.Commands.LiveInputPairing
{
    public class UnpairNewtonFromSmartglovesRightCommand : NewtonPairingCommand
    {
        public UnpairNewtonFromSmartglovesRightCommand(World world, NewtonComponent newton) : base(world, newton, LayerRole.GloveR, null)
        {
        }
    }
}
