using System;
using EntitiesUserFunctions.Interfaces;

namespace EntitiesUserFunctions.Commands
{
    /// <summary>A command made of a do and an undo action.</summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Action _undo;

        public DelegateCommand(Action execute, Action undo)
        {
            _execute = execute;
            _undo = undo;
        }

        public void Execute() => _execute();

        public void Undo() => _undo();
    }
}
