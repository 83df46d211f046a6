/*
 * Wraps a TextMeshPro input field that holds a length in metres. Owners configure it first through
 * the limit, clamp, empty and error setters. Each text change is parsed and reported unclamped,
 * while ending the edit clamps the value, rewrites it with two decimals and reports it. The
 * programmatic setters change the text without notifying the field's listeners, so they raise none
 * of these events.
 */
using System;
using System.Globalization;
using TMPro;
using UnityEngine;

namespace Assets.Studio2.Scripts.UIComponents.Elements
{
    /// <summary>
    /// A text field for a length in metres, shown with two decimals. Typing raises <see cref="onInputChanged"/>; ending the
    /// edit raises <see cref="onInputCommitted"/> with the value kept within the limits set. An empty field raises
    /// <see cref="onEmptyValueSet"/> instead when asked to.
    /// </summary>
    public class MeasurementInputField : MonoBehaviour
    {
        [SerializeField] private TMP_InputField _inputField;

        public event EventHandler<float> onInputChanged;
        public event EventHandler<float> onInputCommitted;
        public event EventHandler<EmptyValueSetArgs> onEmptyValueSet;

        /// <summary>
        /// The limits span every float and clamping stays off until SetMinMaxMeters is called.
        /// </summary>
        private float _minMeters = float.MinValue;
        private float _maxMeters = float.MaxValue;
        private bool _clampToMinimum;
        private bool _clampToMaximum;
        private bool _notifyOnEmpty;
        private bool _errorOnEmpty;
        private bool _errorOutOfRange;
        private string _defaultPlaceholderText;

        public bool IsEmpty => string.IsNullOrWhiteSpace(_inputField.text);

        /// <summary>Empty where a value is required, not a number, or out of the limits where that is an error.</summary>
        public bool IsIncomplete => IsEmpty ? _errorOnEmpty : !TryParse(out var meters) || (_errorOutOfRange && (meters < _minMeters || meters > _maxMeters));

        public bool IsSelected => _inputField.isFocused;

        /// <summary>
        /// Empty or unparseable text reads as 0; a parsed value is clamped only on the sides whose
        /// clamp flag is set.
        /// </summary>
        public float CurrentMetersValue => TryParse(out var meters) ? Clamp(meters) : 0f;

        private void Awake()
        {
            // Captured once so that ResetPlaceholderText can restore the placeholder the field
            // started with.
            _defaultPlaceholderText = (_inputField.placeholder as TMP_Text)?.text;
            _inputField.onValueChanged.AddListener(OnTextChanged);
            _inputField.onEndEdit.AddListener(OnEndEdit);
        }

        private void OnDestroy()
        {
            _inputField.onValueChanged.RemoveListener(OnTextChanged);
            _inputField.onEndEdit.RemoveListener(OnEndEdit);
        }

        public void SetNotifyOnEmpty(bool notifyOnEmpty) => _notifyOnEmpty = notifyOnEmpty;

        public void SetErrorConditions(bool errorOnEmpty, bool errorOutOfRange)
        {
            _errorOnEmpty = errorOnEmpty;
            _errorOutOfRange = errorOutOfRange;
        }

        public void SetMinMaxMeters(float min, float max, bool clampToMinimum, bool clampToMaximum)
        {
            _minMeters = min;
            _maxMeters = max;
            _clampToMinimum = clampToMinimum;
            _clampToMaximum = clampToMaximum;
        }

        public void SetCurrentMetersWithoutNotify(float meters) => _inputField.SetTextWithoutNotify(Format(meters));

        public void ClearCurrentMeters() => _inputField.SetTextWithoutNotify(string.Empty);

        public void SetPlaceholderText(float meters) => SetPlaceholder(Format(meters));

        public void ResetPlaceholderText() => SetPlaceholder(_defaultPlaceholderText);

        private void SetPlaceholder(string text)
        {
            if (_inputField.placeholder is TMP_Text placeholder)
            {
                placeholder.text = text;
            }
        }

        private void OnTextChanged(string text)
        {
            if (IsEmpty)
            {
                if (_notifyOnEmpty)
                {
                    // False marks a field emptied while typing; the commit path below passes true.
                    onEmptyValueSet?.Invoke(this, new EmptyValueSetArgs(false));
                }
            }
            else if (TryParse(out var meters))
            {
                // Text that does not parse, such as a lone minus sign, raises nothing.
                onInputChanged?.Invoke(this, meters);
            }
        }

        private void OnEndEdit(string text)
        {
            if (IsEmpty)
            {
                if (_notifyOnEmpty)
                {
                    onEmptyValueSet?.Invoke(this, new EmptyValueSetArgs(true));
                }
                // An empty commit stops here, so no value is reported and the text stays empty.
                return;
            }
            if (!TryParse(out var meters))
            {
                return;
            }
            // For example, with limits 0.5 to 2.5 and both clamps on, typing 3 commits 2.5 and the
            // field shows 2.50.
            meters = Clamp(meters);
            _inputField.SetTextWithoutNotify(Format(meters));
            onInputCommitted?.Invoke(this, meters);
        }

        /// <summary>
        /// Commas become dots and the invariant culture is used, so 1,75 and 1.75 both parse as
        /// 1.75 whatever the system locale.
        /// </summary>
        private bool TryParse(out float meters) =>
            float.TryParse(_inputField.text?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out meters);

        private float Clamp(float meters)
        {
            // A side without its clamp flag lets out-of-range values through; IsIncomplete flags
            // them only when out-of-range errors are on.
            if (_clampToMinimum && meters < _minMeters)
            {
                return _minMeters;
            }
            return _clampToMaximum && meters > _maxMeters ? _maxMeters : meters;
        }

        /// <summary>
        /// Always a dot and two decimals, so 1.756 shows as 1.76.
        /// </summary>
        private static string Format(float meters) => meters.ToString("0.00", CultureInfo.InvariantCulture);
    }
}
