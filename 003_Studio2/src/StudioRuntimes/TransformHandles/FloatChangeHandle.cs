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
        private float _startValue;
        private bool _isChanging;

        public FloatChangeHandle(Func<float> get, Action<float> set, CommandHistory history, Action changed = null)
        {
            _get = get;
            _set = set;
            _history = history;
            _changed = changed;
            _startValue = get();
        }

        public float GetCurrentValue() => _get();

        public void UpdateContinuous(float value)
        {
            // an edit starts from the value shown then, which undo and redo may have changed since the last commit
            if (!_isChanging)
                _startValue = _get();
            _isChanging = true;
            _set(value);
        }

        public void Commit()
        {
            var from = _startValue;
            var to = _get();
            _isChanging = false;
            if (from == to)
                return;

            _history.Push(new DelegateCommand(() => SetAndRaise(to), () => SetAndRaise(from)));
            _startValue = to;
        }

        private void SetAndRaise(float value)
        {
            _set(value);
            _changed?.Invoke();
        }
    }
}
