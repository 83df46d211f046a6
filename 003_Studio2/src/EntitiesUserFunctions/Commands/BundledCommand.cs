/*
 * Groups commands into one undoable step. The sequence is copied into a list at construction,
 * executed in order and undone from last to first.
 */
using System.Collections.Generic;
using System.Linq;
using EntitiesUserFunctions.Interfaces;

namespace EntitiesUserFunctions.Commands
{
    /// <summary>Several commands done as one step: executed in order, undone in reverse order.</summary>
    public class BundledCommand : ICommand
    {
        private readonly List<ICommand> _commands;

        public BundledCommand(IEnumerable<ICommand> commands)
        {
            _commands = commands.ToList();
        }

        public void Execute()
        {
            foreach (var command in _commands)
                command.Execute();
        }

        public void Undo()
        {
            // Reverse order lets each Undo see the state its own Execute left; for example, with A
            // then B, B is undone before A.
            for (var i = _commands.Count - 1; i >= 0; i--)
                _commands[i].Undo();
        }
    }
}
