using System;
using EntityTypes;

namespace Entities.Animation.AnimXCurves
{
    /// <summary>A curve of numbers; a bool curve (foot locks, switches) keeps 0 and 1 and steps instead of interpolating.</summary>
    public class FloatCurve : AnimationCurve<float>
    {
        public bool isBoolean;

        public event EventHandler<TimeLong> onChangeRequested;

        public bool GetKeyBoolValue(int index) => GetKeyValue(index) >= 0.5f;

        public void RaiseChangeRequested(TimeLong time) => onChangeRequested?.Invoke(this, time);

        protected override float Interpolate(float from, float to, float factor) => isBoolean ? from : from + (to - from) * factor;
    }
}
