/*
 * Shows one actor measurement, given as this entry's value, in a MeasurementInputField and reports
 * edits upward through onMeasurementValueChanged. A committed input sends
 * ActorMeasurementValueChangedArgs with the new value in meters. Changes that are not committed,
 * and emptying a field without clearing it, send null args, so listeners only check the state
 * again. Initialize has to run with the dimensions source before UpdateValues, which reads that
 * source's limits and values. Values the source marks as auto-set are shown as an empty field, and
 * optional fields then get the value as placeholder text.
 */
using System;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.UIComponents.Elements;
using Entities.Components;
using Entities.Helper;
using Studio2.Scripts.DependencyInjection;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile
{
    /// <summary>
    /// Carries the measurement that changed and its committed value; listeners may also receive
    /// null in place of these args.
    /// </summary>
    public class ActorMeasurementValueChangedArgs : EventArgs
    {
        public ActorProfileMeasurement                      Measurement { get; }
        public float                                        NewValue    { get; }

        public ActorMeasurementValueChangedArgs(ActorProfileMeasurement measurement, float newValue)
        {
            Measurement = measurement;
            NewValue = newValue;
        }
    }
    public class ActorProfileMeasurementInput : DataViewEntryWithProperty<ActorProfileMeasurement>
    {
        /// <summary>
        /// Holds the typed value in meters, the min and max limits, and the empty or incomplete
        /// state that is checked here.
        /// </summary>
        [SerializeField]    private         MeasurementInputField _inputField;
        
        public event EventHandler<ActorMeasurementValueChangedArgs>                                   onMeasurementValueChanged;

        
        /// <summary>
        /// Set by Initialize; UpdateValues dereferences it, so Initialize must come first.
        /// </summary>
        private IHaveActorDimensions    _cachedActorDimensions;
        /// <summary>
        /// True when the source reports the value as auto-set rather than entered; such fields
        /// cannot be reset.
        /// </summary>
        private bool                    _isAutosetValue;


        #region Property Fields
        public float CurrentMetersValue => _inputField.CurrentMetersValue;
        /// <summary>
        /// Required measurements get a trailing "*", for example a required "Height" is shown as
        /// "Height*".
        /// </summary>
        public string MeasurementName { get; private set; }
        public string ResetButtonTooltipText { get; private set; }
        public bool CanResetField => !_isAutosetValue;
        public Sprite DimensionTooltipImage { get; private set; }
        protected override string ViewName => value.DisplayName;
        #endregion
        
        /// <summary>
        /// Builds the label and tooltip image, then subscribes to the field; OnEntryDestroyed
        /// removes the same handlers.
        /// </summary>
        protected override void OnEntryStart()
        {
            base.OnEntryStart();
            
            this.MeasurementName = value.DisplayName;
            if (value.IsRequired)
            {
                this.MeasurementName += "*";
            }

            // The tooltip image is left unset when the config has no image for this dimension.
            if (TooltipImageManager.Config.ActorProfileDimensions.TryGetValue(value.Dimension, out var dimensionTooltipImage))
            {
                this.DimensionTooltipImage = dimensionTooltipImage;
            }
            
            _inputField.onInputCommitted += _inputField_onInputCommitted;
            _inputField.onInputChanged += _inputField_onInputChanged;
            _inputField.onEmptyValueSet += _inputField_onEmptyValueSet;
            
            RaiseOnValueChanged();
        }
        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();
            
            _inputField.onInputCommitted -= _inputField_onInputCommitted;
            _inputField.onInputChanged -= _inputField_onInputChanged;
            _inputField.onEmptyValueSet -= _inputField_onEmptyValueSet;
        }
        private void _inputField_onInputChanged(object sender, float e)
        {
            onMeasurementValueChanged?.Invoke(this, null);
        }
        private void _inputField_onInputCommitted(object sender, float measurementValue)
        {
            SetNewValue(measurementValue);
        }
        /// <summary>
        /// A cleared field is reset to the default value, which is sent as a real change; otherwise
        /// listeners only check the state again.
        /// </summary>
        private void _inputField_onEmptyValueSet(object sender, EmptyValueSetArgs args)
        {
            if (args.ClearInputField)
            {
                ResetToDefault();
            }
            else
            {
                onMeasurementValueChanged?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Required fields get "Clear value" on the reset button and optional fields get "Reset to
        /// default".
        /// </summary>
        public void Initialize(IHaveActorDimensions actorDimensions)
        {
            _cachedActorDimensions = actorDimensions;
            _inputField.SetNotifyOnEmpty(true);
            // Passes whether the measurement is required to the field's error conditions.
            _inputField.SetErrorConditions(value.IsRequired, true);
            this.ResetButtonTooltipText = value.IsRequired ? "Clear value" : "Reset to default";
            
            UpdateValues();
        }

        /// <summary>
        /// Reloads limits and value from the cached source; the panel calls it after any dimension
        /// change, because one change can move others.
        /// </summary>
        public void UpdateValues()
        {
            _cachedActorDimensions.GetMinimumMaximum(this.value.Dimension, out var min, out var max);
            _inputField.SetMinMaxMeters(min, max, true, true);

            // This local value hides the entry's own value, which is why this.value is used around
            // it.
            var value = _cachedActorDimensions.GetDimensionValue(this.value.Dimension, out _isAutosetValue);
            if (_isAutosetValue)
            {
                _inputField.ClearCurrentMeters();
                if (!this.value.IsRequired)
                {
                    _inputField.SetPlaceholderText(Mathf.Abs(value));//to have an absolute value as placeholder text
                }
            }
            else
            {
                // Sets the value without notifying, so the reload does not send a change event
                // back.
                _inputField.SetCurrentMetersWithoutNotify(value);
                _inputField.ResetPlaceholderText();
            }
            
            RaiseOnValueChanged();
        }

        public bool IsEmpty()
        {
            return _inputField.IsEmpty;
        }
        public bool IsIncomplete()
        {
            return _inputField.IsIncomplete;
        }
        public bool IsSelected()
        {
            return _inputField.IsSelected;
        }

        private void SetNewValue(float newValue)
        {
            onMeasurementValueChanged?.Invoke(this, new ActorMeasurementValueChangedArgs(value, newValue));
        }
        
        /// <summary>
        /// Sends the dimension's default value up as if the user had committed it.
        /// </summary>
        public void ResetToDefault()
        {
            SetNewValue(ActorProfileHelper.GetDefaultValue(value.Dimension, true));
        }
    }
}
