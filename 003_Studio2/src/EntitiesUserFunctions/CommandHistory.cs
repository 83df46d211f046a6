/*
 * Keeps undo and redo stacks of ICommand objects. Execute runs a command and records it, while
 * Push records a command that is already applied; both clear the redo stack. Undo and Redo move a
 * command between the stacks, holding the lock only while the stacks are touched, so the command
 * itself runs outside the lock.
 */
using System.Collections.Generic;
using EntitiesUserFunctions.Interfaces;

namespace EntitiesUserFunctions
{
    /// <summary>The undo and redo stacks of a scene. A new command clears what could be redone.</summary>
    public class CommandHistory
    {
        private readonly object _lock = new object();
        private readonly Stack<ICommand> _undo = new Stack<ICommand>();
        private readonly Stack<ICommand> _redo = new Stack<ICommand>();

        public bool CanUndo
        {
            get { lock (_lock) return _undo.Count > 0; }
        }

        public bool CanRedo
        {
            get { lock (_lock) return _redo.Count > 0; }
        }

        public void Execute(ICommand command)
        {
            // The command runs before Push, so if it throws it is not recorded and the redo stack
            // is kept.
            command.Execute();
            Push(command);
        }

        /// <summary>Records a command whose effect is already applied (such as a committed continuous edit).</summary>
        public void Push(ICommand command)
        {
            lock (_lock)
            {
                _undo.Push(command);
                // After a new edit, the commands that could be redone no longer apply, so they are
                // dropped.
                _redo.Clear();
            }
        }

        public bool Undo()
        {
            ICommand command;
            lock (_lock)
            {
                if (_undo.Count == 0)
                    return false;
                command = _undo.Pop();
            }

            // The command is popped before it runs, so if Undo throws it ends up in neither stack;
            // the same holds for Redo.
            command.Undo();
            lock (_lock)
                _redo.Push(command);
            return true;
        }

        public bool Redo()
        {
            ICommand command;
            lock (_lock)
            {
                if (_redo.Count == 0)
                    return false;
                command = _redo.Pop();
            }

            command.Execute();
            lock (_lock)
                _undo.Push(command);
            return true;
        }
    }
}
