using System;

namespace Assets.Studio2.Scripts.Views.Entities3DView
{
    /// <summary>
    /// The warning sphere inside a Coil Pro's minimum range: shown as a glove comes near, fading in over the last stretch before the
    /// minimum range, saturated (error) once a glove is inside it.
    /// </summary>
    public class InnerCoilSphereLogic
    {
        private readonly float _innerRadius;
        private readonly float _showLimit;
        private readonly float _fadeOffset;
        private readonly Action<float> _setFade;
        private readonly Action<bool> _setEnabled;
        private readonly Action<bool> _setSaturated;

        public bool IsEnabled { get; private set; }
        public bool IsSaturated { get; private set; }

        public InnerCoilSphereLogic(float innerRadius, float showLimit, float fadeOffset, Action<float> setFade, Action<bool> setEnabled, Action<bool> setSaturated)
        {
            _innerRadius = innerRadius;
            _showLimit = showLimit;
            _fadeOffset = fadeOffset;
            _setFade = setFade;
            _setEnabled = setEnabled;
            _setSaturated = setSaturated;
        }

        /// <summary>The distance of the nearest glove to the coil (float.MaxValue when none is near).</summary>
        public void ApplyMinimumDistanceToShader(float distance)
        {
            if (distance >= _showLimit)
            {
                ForceHideInnerSphere();
                return;
            }

            SetEnabled(true);
            SetSaturated(distance <= _innerRadius);
            float fadeStart = _showLimit - _fadeOffset;
            float fade = distance <= fadeStart ? 1f : (_showLimit - distance) / Math.Max(_fadeOffset, float.Epsilon);
            _setFade(Math.Clamp(fade, 0f, 1f));
        }

        public void ForceHideInnerSphere()
        {
            SetEnabled(false);
            SetSaturated(false);
            _setFade(0f);
        }

        private void SetEnabled(bool isEnabled)
        {
            IsEnabled = isEnabled;
            _setEnabled(isEnabled);
        }

        private void SetSaturated(bool isSaturated)
        {
            IsSaturated = isSaturated;
            _setSaturated(isSaturated);
        }
    }
}
