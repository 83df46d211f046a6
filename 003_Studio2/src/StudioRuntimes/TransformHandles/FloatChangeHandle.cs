using System;
using EntitiesUserFunctions;
using EntitiesUserFunctions.Commands;

namespace StudioRuntimes.TransformHandles
{
    /// <summary>
    /// A float change handle over a getter and setter, committing into a scene's undo history; undo and redo raise
    /// <c>changed</c> when given, so views of the value refresh.
    /// </summary>
    public class FloatChangeHandle : IFloatChangeHandle
    {
        private readonly Func<float> _get;
        private readonly Action<float> _set;
        private readonly CommandHistory _history;
        private readonly Action _changed;
        private float? _startValue;   // the value the edit under way began from; null between edits

        public FloatChangeHandle(Func<float> get, Action<float> set, CommandHistory history, Action changed = null)
        {
            _get = get;
            _set = set;
            _history = history;
            _changed = changed;
        }

        public float GetCurrentValue() => _get();

        public void UpdateContinuous(float value)
        {
            // an edit starts from the value shown then, which undo and redo may have changed since the last commit
            _startValue ??= _get();
            _set(value);
        }

        public void Commit()
        {
            var from = _startValue ?? _get();
            var to = _get();
            _startValue = null;
            if (from == to)
                return;

            _history.Push(new DelegateCommand(() => SetAndRaise(to), () => SetAndRaise(from)));
        }

        private void SetAndRaise(float value)
        {
            _set(value);
            _changed?.Invoke();
        }
    }
}
