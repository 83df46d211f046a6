/*
 * Clears the actor's GloveL pairing by passing a null live action; Undo restores whatever was
 * paired before.
 */
using Entities.Animation;
using Entities.Components;
using Entities.Persistence;

namespace EntitiesUserFunctions.Commands.LiveInputPairing
{
    public class UnpairNewtonFromSmartglovesLeftCommand : NewtonPairingCommand
    {
        public UnpairNewtonFromSmartglovesLeftCommand(World world, NewtonComponent newton) : base(world, newton, LayerRole.GloveL, null)
        {
        }
    }
}
