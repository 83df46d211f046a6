/*
 * A curve of numbers that steps between keys when isBoolean is set, and applies batches of key
 * edits while recording the edits that reverse them.
 */
using System;
using System.Collections.Generic;
using EntityTypes;

namespace Entities.Animation.AnimXCurves
{
    /// <summary>A curve of numbers; a bool curve (foot locks, switches) keeps 0 and 1 and steps instead of interpolating.</summary>
    public class FloatCurve : AnimationCurve<float>
    {
        public bool isBoolean;

        public event EventHandler<TimeLong> onChangeRequested;

        /// <summary>
        /// Any value of 0.5 or more reads as on.
        /// </summary>
        public bool GetKeyBoolValue(int index) => GetKeyValue(index) >= 0.5f;

        public void RaiseChangeRequested(TimeLong time) => onChangeRequested?.Invoke(this, time);

        /// <summary>Applies key edits and returns the edits that undo them.</summary>
        public List<EditCurveOperation> Apply(IEnumerable<EditCurveOperation> operations)
        {
            var undo = new List<EditCurveOperation>();
            foreach (var operation in operations)
            {
                var index = FindKey(operation.time);
                // Each undo edit restores the key's state from before this edit and goes to the
                // front, so the undo list runs backwards. For example, setting keys at times 1 and
                // 2 that did not exist gives undo [remove 2, remove 1].
                undo.Insert(0, index >= 0
                    ? new EditCurveOperation(EditCurveOperation.OperationType.SetKey, operation.time, GetKeyValue(index))
                    : new EditCurveOperation(EditCurveOperation.OperationType.RemoveKey, operation.time));

                if (operation.type == EditCurveOperation.OperationType.SetKey)
                    AddKey(operation.time, operation.value);
                else if (index >= 0)
                    RemoveKeyAt(index);
            }

            return undo;
        }

        /// <summary>
        /// A bool curve holds the earlier key's value until the next key.
        /// </summary>
        protected override float Interpolate(float from, float to, float factor) => isBoolean ? from : from + (to - from) * factor;
    }
}
