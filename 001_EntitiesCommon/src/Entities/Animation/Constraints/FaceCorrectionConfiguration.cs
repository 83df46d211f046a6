/*
 * Holds the face-correction settings behind properties that raise onConfigurationChanged when a
 * value actually changes. Every setter goes through Set, which compares the old and new values
 * before writing. CopyFrom instead writes all fields at once and raises a single event. All fields
 * except the calibration flag are saved.
 */
using System;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Entities.Animation.Constraints
{
    /// <summary>How face-capture weights are corrected: multipliers per region, blink ranges, eye sync, auto corrections.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class FaceCorrectionConfiguration
    {
        /// <summary>
        /// Returns a new instance on each read, so callers that take it do not share one instance.
        /// </summary>
        public static FaceCorrectionConfiguration DEFAULT => new FaceCorrectionConfiguration();

        [JsonProperty] private bool _applyMultipliers = true;
        [JsonProperty] private bool _applyAutoCorrections = true;
        [JsonProperty] private bool _applyCollisions = true;
        [JsonProperty] private bool _isApplyEyesSync;
        [JsonProperty] private bool _applyEyeBlinkRange = true;
        [JsonProperty] private float _browsMult = 1f;
        [JsonProperty] private float _eyesMult = 1f;
        [JsonProperty] private float _jawMult = 1f;
        [JsonProperty] private float _mouthMult = 1f;
        [JsonProperty] private float _leftBlinkingDeadZone;
        [JsonProperty] private float _rightBlinkingDeadZone;
        [JsonProperty] private float _leftBlinkingMax = 1f;
        [JsonProperty] private float _rightBlinkingMax = 1f;
        /// <summary>
        /// The default of 50 lies inside the 0–100 range that the SyncEyesThreshold setter clamps
        /// to; a saved value is loaded straight into the field without clamping.
        /// </summary>
        [JsonProperty] private float _syncEyesThreshold = 50f;
        /// <summary>
        /// Runtime state only: it is not saved, yet CopyFrom and the copy constructor take it over.
        /// </summary>
        private bool _isCalibrationRunning;

        public FaceCorrectionConfiguration()
        {
        }

        public FaceCorrectionConfiguration(FaceCorrectionConfiguration other)
        {
            // Raises the change event, though nothing can be subscribed yet; a null argument
            // throws when its fields are read.
            CopyFrom(other);
        }

        public event EventHandler onConfigurationChanged;

        /// <summary>
        /// Each setter raises the event only on a real change. SyncEyesThreshold clamps first, so
        /// setting 150 stores 100 and raises the event only if the value was not already 100.
        /// </summary>
        public bool ApplyMultipliers { get => _applyMultipliers; set => Set(ref _applyMultipliers, value); }
        public bool ApplyAutoCorrections { get => _applyAutoCorrections; set => Set(ref _applyAutoCorrections, value); }
        public bool ApplyCollisions { get => _applyCollisions; set => Set(ref _applyCollisions, value); }
        public bool IsApplyEyesSync { get => _isApplyEyesSync; set => Set(ref _isApplyEyesSync, value); }
        public bool ApplyEyeBlinkRange { get => _applyEyeBlinkRange; set => Set(ref _applyEyeBlinkRange, value); }
        public bool IsCalibrationRunning { get => _isCalibrationRunning; set => Set(ref _isCalibrationRunning, value); }
        public float BrowsMult { get => _browsMult; set => Set(ref _browsMult, value); }
        public float EyesMult { get => _eyesMult; set => Set(ref _eyesMult, value); }
        public float JawMult { get => _jawMult; set => Set(ref _jawMult, value); }
        public float MouthMult { get => _mouthMult; set => Set(ref _mouthMult, value); }
        public float LeftBlinkingDeadZone { get => _leftBlinkingDeadZone; set => Set(ref _leftBlinkingDeadZone, value); }
        public float RightBlinkingDeadZone { get => _rightBlinkingDeadZone; set => Set(ref _rightBlinkingDeadZone, value); }
        public float LeftBlinkingMax { get => _leftBlinkingMax; set => Set(ref _leftBlinkingMax, value); }
        public float RightBlinkingMax { get => _rightBlinkingMax; set => Set(ref _rightBlinkingMax, value); }

        /// <summary>How far apart (0–100) the eyes may blink before they are synced.</summary>
        public float SyncEyesThreshold { get => _syncEyesThreshold; set => Set(ref _syncEyesThreshold, Math.Clamp(value, 0f, 100f)); }

        /// <summary>Takes every value of another configuration; one change event.</summary>
        public void CopyFrom(FaceCorrectionConfiguration other)
        {
            // Fields are written directly, bypassing Set and its clamp, so the event fires once
            // even when no value differs.
            _applyMultipliers = other._applyMultipliers;
            _applyAutoCorrections = other._applyAutoCorrections;
            _applyCollisions = other._applyCollisions;
            _isApplyEyesSync = other._isApplyEyesSync;
            _applyEyeBlinkRange = other._applyEyeBlinkRange;
            _isCalibrationRunning = other._isCalibrationRunning;
            _browsMult = other._browsMult;
            _eyesMult = other._eyesMult;
            _jawMult = other._jawMult;
            _mouthMult = other._mouthMult;
            _leftBlinkingDeadZone = other._leftBlinkingDeadZone;
            _rightBlinkingDeadZone = other._rightBlinkingDeadZone;
            _leftBlinkingMax = other._leftBlinkingMax;
            _rightBlinkingMax = other._rightBlinkingMax;
            _syncEyesThreshold = other._syncEyesThreshold;
            onConfigurationChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Equals compares boxed values, so setting 1 on a multiplier that is already 1 raises
        /// nothing.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (Equals(field, value))
                return;

            field = value;
            onConfigurationChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
