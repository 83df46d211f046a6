/*
 * Backs the face capture part of the scene selection details panel. It exposes the selected clip's
 * face correction settings as properties for the view, and it turns user input into configuration
 * changes. UpdateSelectedAction must run whenever the selection changes. It finds the active
 * clip's face layer, that layer's FaceCaptureConstraint and its configuration, and subscribes to
 * the configuration's change event. Slider edits follow a press, drag, release order:
 * SetXClicked(true) records the starting value, SetX writes live values, and FinalizeX hands the
 * configuration to ScenePresenter and reports the before and after values to the tracking manager.
 * Toggles and resets also go through ApplyNewFaceConfig, while debug drawing flags are flipped on
 * the constraint alone.
 */
using System;
using Studio2.Scripts.Utilities;
using Entities.Animation;
using Entities.Animation.Actions;
using Entities.Animation.Constraints;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Devices;
using Studio2.Scripts.Managers;

namespace Assets.Studio2.Scripts.Views.SceneView.RightPanel.SceneSelectionDetails
{
	public class FaceCaptureEntry : SerializedPropertyBase
	{
		/// <summary>
		/// Set through SetMixpanelManager; the tracked toggles, finalize and reset methods call it
		/// without a null check, so it has to be assigned before any of them runs.
		/// </summary>
		private IStudioMixPanelTrackingManager _mixPanelTrackingManager;

		/// <summary>
		/// Face capture component that feeds the selected face layer's constraint; it is null when
		/// the selection has no face layer, and ShowFaceCaptureModifiers depends on that.
		/// </summary>
		private FaceCaptureComponent _selectedFaceCaptureComponent;

		private FaceCaptureConstraint _faceCaptureConstraint;

		/// <summary>
		/// Holds the same object as _faceCaptureConstraint.Configuration at the moment
		/// UpdateSelectedAction assigns it; this entry listens to its onConfigurationChanged event.
		/// </summary>
		private FaceCorrectionConfiguration _faceConfig;

		/// <summary>
		/// Clip whose face layer is being edited; ApplyNewFaceConfig passes it to ScenePresenter so
		/// the new configuration reaches the right clip.
		/// </summary>
		private IActorClip _selectedClip;

		/// <summary>
		/// Each slider has a hovered flag and a clicked flag; its value tooltip stays visible while
		/// either one is true.
		/// </summary>
		private bool _eyesHovered = false;

		private bool _eyesClicked = false;

		private bool _browsHovered = false;

		private bool _browsClicked = false;

		private bool _jawHovered = false;

		private bool _jawClicked = false;

		private bool _mouthHovered = false;

		private bool _mouthClicked = false;

		private bool _blinkLHovered = false;

		private bool _blinkLClicked = false;

		private bool _blinkRHovered = false;

		private bool _blinkRClicked = false;

		private bool _syncEyesThresholdHovered = false;

		private bool _syncEyesThresholdClicked = false;

		/// <summary>
		/// Value of each slider captured when it is pressed, used as the "from" value in tracking
		/// once the drag is finalized.
		/// </summary>
		private float _previousEyesFinalizedValue = 0;

		private float _previousBrowsFinalizedValue = 0;

		private float _previousJawFinalizedValue = 0;

		private float _previousMouthFinalizedValue = 0;

		private float _previousBlinkLeftFinalizedValue = 0;

		private float _previousBlinkRightFinalizedValue = 0;

		private float _previousSyncEyesThresholdFinalizedValue = 0;

		public bool ShowFaceCaptureModifiers => _selectedFaceCaptureComponent != null;
		public string DeviceName { get; private set; }
		public bool FaceApplyCorrections => _faceConfig != null && _faceConfig.ApplyMultipliers;
		public bool FaceApplyAutoCorrections => _faceConfig != null && _faceConfig.ApplyAutoCorrections;
		public bool FaceSyncEyes => _faceConfig != null && _faceConfig.IsApplyEyesSync;
		public bool FaceApplyEyesCalibration => _faceConfig != null && _faceConfig.IsCalibrationRunning;
		public bool FaceApplyEyesBlinkRange => _faceConfig != null && _faceConfig.ApplyEyeBlinkRange;
		public bool ShowAutoCorrectionsToggle => _selectedFaceCaptureComponent != null && _selectedFaceCaptureComponent.SupportsAutoCorrections;
		public bool ShowExpressionsResetButton => FaceApplyCorrections && ModifiersValuesChanged();
		public bool ShowBlinkRangeResetButton => FaceApplyEyesBlinkRange && BlinkRangeValuesChanged();
		public bool ShowSyncEyesResetButton => FaceSyncEyes && SyncEyesValuesChanged();
		public bool ShowEyesValueTooltip => _eyesClicked || _eyesHovered;
		public bool ShowBrowsValueTooltip => _browsClicked || _browsHovered;
		public bool ShowJawValueTooltip => _jawClicked || _jawHovered;
		public bool ShowMouthValueTooltip => _mouthClicked || _mouthHovered;
		public bool ShowBlinkLValueTooltip => _blinkLClicked || _blinkLHovered;
		public bool ShowBlinkRValueTooltip => _blinkRClicked || _blinkRHovered;
		public bool ShowSyncEyesThresholdTooltip => _syncEyesThresholdClicked || _syncEyesThresholdHovered;
		public float FaceBrowsModifier => _faceConfig == null ? 0 : _faceConfig.BrowsMult;
		public float FaceEyesModifier => _faceConfig == null ? 0 : _faceConfig.EyesMult;
		public float FaceJawModifier => _faceConfig == null ? 0 : _faceConfig.JawMult;
		public float FaceMouthModifier => _faceConfig == null ? 0 : _faceConfig.MouthMult;
		public float LeftBlinkingDeadZone => _faceConfig == null ? 0 : _faceConfig.LeftBlinkingDeadZone;
		public float LeftBlinkingMax => _faceConfig == null ? 0 : _faceConfig.LeftBlinkingMax;
		public float RightBlinkingDeadZone => _faceConfig == null ? 0 : _faceConfig.RightBlinkingDeadZone;
		public float RightBlinkingMax => _faceConfig == null ? 0 : _faceConfig.RightBlinkingMax;
		public float SyncEyesThreshold => _faceConfig == null ? 0 : _faceConfig.SyncEyesThreshold;
		/// <summary>
		/// With no configuration the nullable value formats as an empty string; otherwise P0 scales
		/// by 100, so a BrowsMult of 1.2 shows as 120 percent.
		/// </summary>
		public string BrowsValueString => $"{_faceConfig?.BrowsMult:P0}";
		public string EyesValueString => $"{_faceConfig?.EyesMult:P0}";
		public string JawValueString => $"{_faceConfig?.JawMult:P0}";
		public string MouthValueString => $"{_faceConfig?.MouthMult:P0}";
		public string EyeLeftBlinkDeadZoneString => $"{_faceConfig?.LeftBlinkingDeadZone:P0}";
		public string EyeRightBlinkDeadZoneString => $"{_faceConfig?.RightBlinkingDeadZone:P0}";
		public string EyeLeftBlinkMaxString => $"{_faceConfig?.LeftBlinkingMax:P0}";
		public string EyeRightBlinkMaxString => $"{_faceConfig?.RightBlinkingMax:P0}";
		/// <summary>
		/// The threshold is divided by 100 before percent formatting, which multiplies by 100
		/// again, so a stored 25 shows as 25 percent instead of 2500 percent.
		/// </summary>
		public string SyncEyesThresholdString => $"{_faceConfig?.SyncEyesThreshold / 100:P0}";

		public void SetMixpanelManager(IStudioMixPanelTrackingManager mixPanelTrackingManager)
		{
			_mixPanelTrackingManager = mixPanelTrackingManager;
		}

		/// <summary>
		/// Rebinds the entry to the current selection. It unsubscribes from the old configuration
		/// first, because the references are cleared next and the handler could not be removed
		/// later. If the old handler stayed attached, that configuration would keep refreshing this
		/// entry.
		/// </summary>
		public void UpdateSelectedAction()
		{
			if (_faceConfig != null)
			{
				_faceConfig.onConfigurationChanged -= FaceCorrectionConfiguration_onConfigurationChanged;
			}
			
			// All references are cleared before the lookup, so a selection without a face layer
			// leaves every property reporting its empty or zero state.
			_selectedFaceCaptureComponent = null;
			_faceCaptureConstraint = null;
			_faceConfig = null;
			_selectedClip = null;

			DeviceName = null;

			// Only the active clip matters here; the other outputs of the selection query are
			// discarded.
			if (ScenePresenter.instance.TryGetSelectedActor(out _, out _, out _, out var activeClip) && activeClip.HasFaceLayer())
			{
				_selectedClip = activeClip;
				var action = activeClip.GetFaceLayer().action;
				_faceCaptureConstraint = action.GetFirstConstraintByType<FaceCaptureConstraint>();
				_faceConfig = _faceCaptureConstraint.Configuration;
				_faceConfig.onConfigurationChanged += FaceCorrectionConfiguration_onConfigurationChanged;
				// The component is resolved from the face layer action's animatables, and its
				// display name becomes DeviceName; true is passed through to GetDisplayName
				// unchanged.
				_selectedFaceCaptureComponent = _faceCaptureConstraint.faceCaptureSource.GetReferencedComponent(action.animatables.ToArray());
				DeviceName = _selectedFaceCaptureComponent.GetDisplayName(true);
			}
			// Raised in both branches so the view redraws even when the selection loses its face
			// layer.
			RaiseOnValueChanged();
		}

		/// <summary>
		/// Forwards configuration changes made elsewhere, for example through ScenePresenter, so
		/// that the panel refreshes.
		/// </summary>
		private void FaceCorrectionConfiguration_onConfigurationChanged(object sender, EventArgs e)
		{
			RaiseOnValueChanged();
		}
		/// <summary>
		/// Toggle methods assume UpdateSelectedAction found a face layer, since they dereference
		/// the configuration and constraint without null checks. This one flips the flag from the
		/// constraint's configuration, tracks the new state, then applies.
		/// </summary>
		public void ToggleApplyCorrectionsFace()
		{
			_faceConfig.ApplyMultipliers = !_faceCaptureConstraint.Configuration.ApplyMultipliers;
			_mixPanelTrackingManager.TrackFaceFilterToggled(ActorFaceFilters.EXPRESSION_MODIFIERS, _faceConfig.ApplyMultipliers, _selectedFaceCaptureComponent);
			ApplyNewFaceConfig(_faceConfig);
		}
		public void ToggleApplyAutoCorrections()
		{
			_faceConfig.ApplyAutoCorrections = !_faceCaptureConstraint.Configuration.ApplyAutoCorrections;
			_mixPanelTrackingManager.TrackFaceFilterToggled(ActorFaceFilters.AUTO_CORRECTIONS, _faceConfig.ApplyAutoCorrections, _selectedFaceCaptureComponent);
			ApplyNewFaceConfig(_faceConfig);
		}
		/// <summary>
		/// Unlike the other filter toggles, this one applies the change without a tracking call.
		/// </summary>
		public void ToggleApplyCollisionsFace()
		{
			_faceConfig.ApplyCollisions = !_faceCaptureConstraint.Configuration.ApplyCollisions;
			ApplyNewFaceConfig(_faceConfig);
		}

		/// <summary>
		/// The debug drawing flags live on the constraint itself, not in the configuration, so
		/// these toggles only redraw the panel and do not go through ScenePresenter.
		/// </summary>
		public void ToggleDebugDrawFace()
		{
			_faceCaptureConstraint.DebugDraw = !_faceCaptureConstraint.DebugDraw;
			RaiseOnValueChanged();
		}

		public void ToggleDebugDrawRegionsFace()
		{
			_faceCaptureConstraint.DebugDrawRegions = !_faceCaptureConstraint.DebugDrawRegions;
			RaiseOnValueChanged();
		}

		public void ToggleDebugDrawCollisionsFace()
		{
			_faceCaptureConstraint.DebugDrawCollisions = !_faceCaptureConstraint.DebugDrawCollisions;
			RaiseOnValueChanged();
		}

		public void ToggleApplyEyesCalibration()
		{
			_faceConfig.IsCalibrationRunning = !_faceConfig.IsCalibrationRunning;
			ApplyNewFaceConfig(_faceConfig);
		}

		public void ToggleSyncEyes()
		{
			_faceConfig.IsApplyEyesSync = !_faceConfig.IsApplyEyesSync;
			_mixPanelTrackingManager.TrackFaceFilterToggled(ActorFaceFilters.SYNC_EYES, _faceConfig.IsApplyEyesSync, _selectedFaceCaptureComponent);
			ApplyNewFaceConfig(_faceConfig);
		}

		public void ToggleApplyEyeBlinkRange()
		{
			_faceConfig.ApplyEyeBlinkRange = !_faceConfig.ApplyEyeBlinkRange;
			_mixPanelTrackingManager.TrackFaceFilterToggled(ActorFaceFilters.BLINK_RANGE, _faceConfig.ApplyEyeBlinkRange, _selectedFaceCaptureComponent);
			ApplyNewFaceConfig(_faceConfig);
		}

		/// <summary>
		/// Called repeatedly while a slider is dragged. It writes straight into the constraint's
		/// configuration and only notifies the view; tracking and ApplyNewFaceConfig are left to
		/// the matching Finalize method.
		/// </summary>
		public void SetBrowsModifier(float val)
		{
			_faceCaptureConstraint.Configuration.BrowsMult = val;
			RaiseOnValueChanged();
		}

		public void SetEyesModifier(float val)
		{
			_faceCaptureConstraint.Configuration.EyesMult = val;
			RaiseOnValueChanged();
		}

		public void SetJawModifier(float val)
		{
			_faceCaptureConstraint.Configuration.JawMult = val;
			RaiseOnValueChanged();
		}

		public void SetMouthModifier(float val)
		{
			_faceCaptureConstraint.Configuration.MouthMult = val;
			RaiseOnValueChanged();
		}

		/// <summary>
		/// The dead zone setters have no Finalize counterpart here, so their values reach the
		/// constraint's configuration only through these live writes.
		/// </summary>
		public void SetLeftBlinkingDeadZone(float val)
		{
			_faceCaptureConstraint.Configuration.LeftBlinkingDeadZone = val;
			RaiseOnValueChanged();
		}

		public void SetLeftBlinkingMax(float val)
		{
			_faceCaptureConstraint.Configuration.LeftBlinkingMax = val;
			RaiseOnValueChanged();
		}

		public void SetRightBlinkingDeadZone(float val)
		{
			_faceCaptureConstraint.Configuration.RightBlinkingDeadZone = val;
			RaiseOnValueChanged();
		}

		public void SetRightBlinkingMax(float val)
		{
			_faceCaptureConstraint.Configuration.RightBlinkingMax = val;
			RaiseOnValueChanged();
		}

		public void SetSyncEyesThreshold(float val)
		{
			_faceCaptureConstraint.Configuration.SyncEyesThreshold = val;
			RaiseOnValueChanged();
		}

		/// <summary>
		/// Runs when a slider is released. It copies the live value into _faceConfig, reports the
		/// value recorded at press time together with the final value, then pushes the
		/// configuration through ScenePresenter. For example, pressing at 1.0 and releasing at 1.3
		/// tracks 1.0 to 1.3.
		/// </summary>
		public void FinalizeBrowsModifier()
		{
			_faceConfig.BrowsMult = _faceCaptureConstraint.Configuration.BrowsMult;
			_mixPanelTrackingManager.TrackFaceModifierValueChanged(ActorFaceModifiers.BROWS, _previousBrowsFinalizedValue, _faceConfig.BrowsMult, _selectedFaceCaptureComponent);
			ApplyNewFaceConfig(_faceConfig);
		}

		public void FinalizeEyesModifier()
		{
			_faceConfig.EyesMult = _faceCaptureConstraint.Configuration.EyesMult;
			_mixPanelTrackingManager.TrackFaceModifierValueChanged(ActorFaceModifiers.EYES, _previousEyesFinalizedValue, _faceConfig.EyesMult, _selectedFaceCaptureComponent);
			ApplyNewFaceConfig(_faceConfig);
		}

		public void FinalizeJawModifier()
		{
			_faceConfig.JawMult = _faceCaptureConstraint.Configuration.JawMult;
			_mixPanelTrackingManager.TrackFaceModifierValueChanged(ActorFaceModifiers.JAW, _previousJawFinalizedValue, _faceConfig.JawMult, _selectedFaceCaptureComponent);
			ApplyNewFaceConfig(_faceConfig);
		}

		public void FinalizeMouthModifier()
		{
			_faceConfig.MouthMult = _faceCaptureConstraint.Configuration.MouthMult;
			_mixPanelTrackingManager.TrackFaceModifierValueChanged(ActorFaceModifiers.MOUTH, _previousMouthFinalizedValue, _faceConfig.MouthMult, _selectedFaceCaptureComponent);
			ApplyNewFaceConfig(_faceConfig);
		}

		public void FinalizeLeftBlinkingMax()
		{
			_faceConfig.LeftBlinkingMax = _faceCaptureConstraint.Configuration.LeftBlinkingMax;
			_mixPanelTrackingManager.TrackFaceModifierValueChanged(ActorFaceModifiers.BLINK_RANGE_L, _previousBlinkLeftFinalizedValue, _faceConfig.LeftBlinkingMax, _selectedFaceCaptureComponent);
			ApplyNewFaceConfig(_faceConfig);
		}

		public void FinalizeRightBlinkingMax()
		{
			_faceConfig.RightBlinkingMax = _faceCaptureConstraint.Configuration.RightBlinkingMax;
			_mixPanelTrackingManager.TrackFaceModifierValueChanged(ActorFaceModifiers.BLINK_RANGE_R, _previousBlinkRightFinalizedValue, _faceConfig.RightBlinkingMax, _selectedFaceCaptureComponent);
			ApplyNewFaceConfig(_faceConfig);
		}

		public void FinalizeSyncEyesThreshold()
		{
			_faceConfig.SyncEyesThreshold = _faceCaptureConstraint.Configuration.SyncEyesThreshold;
			_mixPanelTrackingManager.TrackFaceModifierValueChanged(ActorFaceModifiers.SYNC_EYES_THRESHOLD, _previousSyncEyesThresholdFinalizedValue, _faceConfig.SyncEyesThreshold, _selectedFaceCaptureComponent);
			ApplyNewFaceConfig(_faceConfig);
		}

		/// <summary>
		/// Builds a copy of the current configuration with only the four expression multipliers set
		/// back to DEFAULT, so other settings such as blink range and eye sync are kept.
		/// _faceConfig itself is not modified here.
		/// </summary>
		public void ResetModifierValues()
		{
			var config = new FaceCorrectionConfiguration(_faceConfig)
			{
				EyesMult = FaceCorrectionConfiguration.DEFAULT.EyesMult,
				BrowsMult = FaceCorrectionConfiguration.DEFAULT.BrowsMult,
				JawMult = FaceCorrectionConfiguration.DEFAULT.JawMult,
				MouthMult = FaceCorrectionConfiguration.DEFAULT.MouthMult
			};
			// Applied before tracking, so the reset reaches the clip even if the tracking call
			// throws.
			ApplyNewFaceConfig(config);
			_mixPanelTrackingManager.TrackFaceFilterValuesReset(ActorFaceFilters.EXPRESSION_MODIFIERS, _selectedFaceCaptureComponent);
		}

		/// <summary>
		/// Resets only the two blink maxima; the dead zones keep their current values.
		/// </summary>
		public void ResetBlinkRangeValues()
		{
			var config = new FaceCorrectionConfiguration(_faceConfig)
			{
				LeftBlinkingMax = FaceCorrectionConfiguration.DEFAULT.LeftBlinkingMax,
				RightBlinkingMax = FaceCorrectionConfiguration.DEFAULT.RightBlinkingMax
			};
			ApplyNewFaceConfig(config);
			_mixPanelTrackingManager.TrackFaceFilterValuesReset(ActorFaceFilters.BLINK_RANGE, _selectedFaceCaptureComponent);
		}

		public void ResetSyncEyesValues()
		{
			var config = new FaceCorrectionConfiguration(_faceConfig)
			{
				SyncEyesThreshold = FaceCorrectionConfiguration.DEFAULT.SyncEyesThreshold,
			};
			ApplyNewFaceConfig(config);
			_mixPanelTrackingManager.TrackFaceFilterValuesReset(ActorFaceFilters.SYNC_EYES, _selectedFaceCaptureComponent);
		}

		/// <summary>
		/// Single route through which configuration changes reach the clip; the presenter receives
		/// the clip together with the configuration object.
		/// </summary>
		private void ApplyNewFaceConfig(FaceCorrectionConfiguration newConfig)
		{
			ScenePresenter.instance.SetFaceCaptureConfiguration(_selectedClip, newConfig);
		}

		public void SetEyesHovered(bool value)
		{
			_eyesHovered = value;
			RaiseOnValueChanged();
		}

		/// <summary>
		/// Pressing (true) records the current multiplier as the baseline for the next
		/// FinalizeEyesModifier call; releasing (false) keeps that baseline and only hides the
		/// tooltip once hover is also false.
		/// </summary>
		public void SetEyesClicked(bool value)
		{
			_eyesClicked = value;

			if (_eyesClicked)
			{
				_previousEyesFinalizedValue = _faceConfig.EyesMult;
			}
			RaiseOnValueChanged();
		}

		public void SetBrowsHovered(bool value)
		{
			_browsHovered = value;
			RaiseOnValueChanged();
		}

		public void SetBrowsClicked(bool value)
		{
			_browsClicked = value;

			if (_browsClicked)
			{
				_previousBrowsFinalizedValue = _faceConfig.BrowsMult;
			}
			RaiseOnValueChanged();
		}

		public void SetJawHovered(bool value)
		{
			_jawHovered = value;
			RaiseOnValueChanged();
		}

		public void SetJawClicked(bool value)
		{
			_jawClicked = value;

			if (_jawClicked)
			{
				_previousJawFinalizedValue = _faceConfig.JawMult;
			}
			RaiseOnValueChanged();
		}

		public void SetMouthHovered(bool value)
		{
			_mouthHovered = value;
			RaiseOnValueChanged();
		}

		public void SetMouthClicked(bool value)
		{
			_mouthClicked = value;

			if (_mouthClicked)
			{
				_previousMouthFinalizedValue = _faceConfig.MouthMult;
			}
			RaiseOnValueChanged();
		}

		public void SetBlinkLHovered(bool value)
		{
			_blinkLHovered = value;
			RaiseOnValueChanged();
		}

		public void SetBlinkLClicked(bool value)
		{
			_blinkLClicked = value;

			if (_blinkLClicked)
			{
				_previousBlinkLeftFinalizedValue = _faceConfig.LeftBlinkingMax;
			}
			RaiseOnValueChanged();
		}

		public void SetBlinkRHovered(bool value)
		{
			_blinkRHovered = value;
			RaiseOnValueChanged();
		}

		public void SetBlinkRClicked(bool value)
		{
			_blinkRClicked = value;

			if (_blinkRClicked)
			{
				_previousBlinkRightFinalizedValue = _faceConfig.RightBlinkingMax;
			}
			RaiseOnValueChanged();
		}

		public void SetSyncEyesThresholdHovered(bool value)
		{
			_syncEyesThresholdHovered = value;
			RaiseOnValueChanged();
		}

		public void SetSyncEyesThresholdClicked(bool value)
		{
			_syncEyesThresholdClicked = value;

			if (_syncEyesThresholdClicked)
			{
				_previousSyncEyesThresholdFinalizedValue = _faceConfig.SyncEyesThreshold;
			}
			RaiseOnValueChanged();
		}

		/// <summary>
		/// Drives ShowExpressionsResetButton. It uses exact float comparison against DEFAULT, so a
		/// value dragged back near the default but not exactly onto it still counts as changed.
		/// </summary>
		private bool ModifiersValuesChanged()
		{
			if (_faceConfig == null)
				return false;
			return _faceConfig.EyesMult != FaceCorrectionConfiguration.DEFAULT.EyesMult
			       || _faceConfig.BrowsMult != FaceCorrectionConfiguration.DEFAULT.BrowsMult
			       || _faceConfig.JawMult != FaceCorrectionConfiguration.DEFAULT.JawMult
			       || _faceConfig.MouthMult != FaceCorrectionConfiguration.DEFAULT.MouthMult;
		}

		/// <summary>
		/// Mirrors ResetBlinkRangeValues by checking only the two maxima, so changed dead zones
		/// alone do not show the blink range reset button.
		/// </summary>
		private bool BlinkRangeValuesChanged()
		{
			if (_faceConfig == null)
				return false;
			return _faceConfig.LeftBlinkingMax != FaceCorrectionConfiguration.DEFAULT.LeftBlinkingMax
			       || _faceConfig.RightBlinkingMax != FaceCorrectionConfiguration.DEFAULT.RightBlinkingMax;
		}

		/// <summary>
		/// The threshold is compared in its stored units against DEFAULT, not in the divided form
		/// used by SyncEyesThresholdString.
		/// </summary>
		private bool SyncEyesValuesChanged()
		{
			if (_faceConfig == null)
				return false;
			return _faceConfig.SyncEyesThreshold != FaceCorrectionConfiguration.DEFAULT.SyncEyesThreshold;
		}
	}
}
