/*
 * Base of the pair and unpair commands. Each one holds a world, an actor's NewtonComponent, a
 * LayerRole and a live action, where a null action unpairs. Execute saves the action currently
 * paired to that role and then sets the new pairing; Undo sets the saved action back, so Undo
 * depends on a prior Execute.
 */
using System;
using Entities.Animation;
using Entities.Animation.Actions.LiveActions;
using Entities.Components;
using Entities.Persistence;
using EntitiesUserFunctions.Interfaces;

namespace EntitiesUserFunctions.Commands.LiveInputPairing
{
    /// <summary>Sets which live action drives one role (body, a hand, the face) of an actor; undo restores the previous one.</summary>
    public abstract class NewtonPairingCommand : ICommand
    {
        private readonly World _world;
        private readonly NewtonComponent _newton;
        private readonly LayerRole _role;
        private readonly BaseLiveAction _liveAction;
        /// <summary>
        /// Captured again on every Execute, so a redo reads whatever pairing is current at that
        /// moment.
        /// </summary>
        private BaseLiveAction _previous;

        protected NewtonPairingCommand(World world, NewtonComponent newton, LayerRole role, BaseLiveAction liveAction)
        {
            _world = world;
            _newton = newton ?? throw new ArgumentNullException(nameof(newton));
            _role = role;
            _liveAction = liveAction;
        }

        protected static BaseLiveAction FindLiveAction(World world, string deviceId) =>
            world.GetLiveActionByDeviceID(deviceId) ?? throw new InvalidOperationException($"No live input with device id {deviceId} in the scene");

        public void Execute()
        {
            _previous = _newton.GetPairedLiveAction(_role);
            _world.SetPairing(_newton, _role, _liveAction);
        }

        public void Undo() => _world.SetPairing(_newton, _role, _previous);
    }
}
