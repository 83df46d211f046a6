/*
 * Drives a paywall modal for the face capture add-on that either says a paid add-on is needed or
 * offers a one-time trial, depending on FaceCaptureTrialUsed. StartFaceCaptureTrial requests the
 * trial subscription and records success or the returned error. On success it pairs the live input
 * and actor supplied earlier through SetPairingData. The flag and text properties are state for
 * bound UI, refreshed through RaiseOnValueChanged, and closing the panel resets them so the next
 * opening starts in the add-on-required state.
 */
using Assets.Studio2.Scripts.Managers;
using Entities.Components;
using Entities.Components.LiveInput;
using Jalvorix.Smartsuit.Studio;
using GarmeDor.models;
using Studio2.Scripts.Managers;
using Studio2.Scripts.UI.MessageBox;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows
{
    public class FaceCaptureAddonRequiredFloatingPanel : PaywallModalBase
    {
        public override FloatingPanelIdentity Identity { get; } = FloatingPanelIdentity.COMMERCIAL_FLOWS_FACE_CAPTURE_ADDON_MODAL;

        /// <summary>
        /// Defaults to true, so the panel shows the paid add-on texts unless a caller sets it to
        /// false before opening; ResetProperties restores true on every close.
        /// </summary>
        public bool FaceCaptureTrialUsed { get; set; } = true;
        /// <summary>
        /// Becomes true once a trial start is requested and stays true through success or failure
        /// until the panel closes.
        /// </summary>
        public bool TrialActivationMode { get; private set; }
        public bool ActivatingFaceCaptureTrial { get; private set; }
        public bool FaceCaptureActivationSucceeded { get; private set; }
        public string ActivatingFaceCaptureTrialText { get; private set; }
        public string ActivatedTrialButtonText { get; private set; }
        private const string STATUS_TEXT_ACTIVATING = "Activating Face Capture trial";
        private const string STATUS_TEXT_SUCCESSFUL = "Face Capture trial activated!";
        private const string BUTTON_TEXT_SUCCESSFUL = "Start recording";
        private const string BUTTON_TEXT_FAILED = "Close";

        private NewtonComponent _pairingNewtonComponent;
        private FaceCaptureComponent _pairingFaceCaptureComponent;
        private string _errorMessage;
        private Serilog.ILogger _logger;

        protected override void Awake()
        {
            base.Awake();
            
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<FaceCaptureAddonRequiredFloatingPanel>().WithUnityContext(this);
        }

        protected override void SetPaywallModalType()
        {
            paywallModalType = PaywallModalType.FACE_CAPTURE_ADDON_NEEDED;
        }

        protected override void SetLearnMoreLink()
        {
            learnMoreLink = "https://www.vendor.example/products/face-capture";
        }

        #region Title, subtitle and description

        public string TitleText => FaceCaptureTrialUsed ? "Face Capture add-on required" : "Try Face Capture for free!";
        public string SubtitleText => FaceCaptureTrialUsed ? "You need a paid add-on for this" : "Activate the 14-day trial";

        public string DescriptionText => FaceCaptureTrialUsed
            ? "With Jalvorix Studio, you pay as you grow.\n\nGet access to real-time facial mocap in Jalvorix Studio with the Face Capture add-on, using our Face Capture smartphone app on iPhone and Android."
            : "Want to try our Face Capture solution to see if it meets your needs? You can try the 1st month of Face Capture for free, once pr. team.\n\nFace Capture requires the Jalvorix Face Capture app, available for iPhones with TrueDepth cameras or Android when using the Jalvorix Headcam.";

        #endregion

        protected override void OnPanelClose()
        {
            base.OnPanelClose();
            ResetProperties();
        }

        /// <summary>
        /// This is async void, so callers cannot await it. Every outcome is reported through
        /// properties and RaiseOnValueChanged, and exceptions are handled here rather than
        /// propagating.
        /// </summary>
        public async void StartFaceCaptureTrial()
        {
            TrialActivationMode = true;
            SetIsTrialActivationOngoing(true);

            try
            {
                var trialSubscription = await StudioRuntimeUnity.StartFCTrialSubscriptions();
                FaceCaptureActivationSucceeded = trialSubscription.result;

                // On a rejected request the returned message is kept both for the status line and
                // for tracking. The finally block still runs and shows it beside the Close button
                // text.
                if (!FaceCaptureActivationSucceeded)
                {
                    _errorMessage = trialSubscription.error_message;
                    ActivatingFaceCaptureTrialText = trialSubscription.error_message;
                    return;
                }

                // Pairing happens only when SetPairingData supplied both components; without them
                // the trial is activated but nothing is paired.
                if (_pairingNewtonComponent != null && _pairingFaceCaptureComponent != null)
                    await ScenePresenter.instance.PairLiveInputWithActor(_pairingNewtonComponent, _pairingFaceCaptureComponent, true);
            }
            catch (System.Exception e)
            {
                // Exceptions from the request or from the pairing land here. If pairing threw
                // after a successful request, FaceCaptureActivationSucceeded stays true and is
                // tracked as a success.
                ErrorPopupPanel.ShowMessage(ErrorCode.FACE_CAPTURE_TRIAL_ACTIVATION_FAILED, e, transform);
            }
            finally
            {
                SetIsTrialActivationOngoing(false);
                // Tracking runs on every exit path, including the early return on failure. When
                // the failure was an exception, _errorMessage may still be empty or null.
                mixPanelTrackingManager.TrackFaceCaptureTrialActivated(FaceCaptureActivationSucceeded, _errorMessage);
                RaiseOnValueChanged();
            }
        }

        private void SetIsTrialActivationOngoing(bool state)
        {
            ActivatingFaceCaptureTrial = state;
            // While activating, the status reads the activating text. Afterwards it shows the
            // success text, or the stored error message when activation did not succeed.
            ActivatingFaceCaptureTrialText = state ? STATUS_TEXT_ACTIVATING : FaceCaptureActivationSucceeded ? STATUS_TEXT_SUCCESSFUL : _errorMessage;
            ActivatedTrialButtonText = FaceCaptureActivationSucceeded ? BUTTON_TEXT_SUCCESSFUL : BUTTON_TEXT_FAILED;
            RaiseOnValueChanged();
        }

        public void SetPairingData(NewtonComponent newtonComponent, FaceCaptureComponent faceCaptureComponent)
        {
            _pairingNewtonComponent = newtonComponent;
            _pairingFaceCaptureComponent = faceCaptureComponent;
        }

        /// <summary>
        /// Pairing data is not cleared here, so it persists until SetPairingData is called again.
        /// </summary>
        private void ResetProperties()
        {
            FaceCaptureTrialUsed = true;
            TrialActivationMode = false;
            ActivatingFaceCaptureTrial = false;
            FaceCaptureActivationSucceeded = false;
            ActivatingFaceCaptureTrialText = "";
            ActivatedTrialButtonText = "";
            _errorMessage = "";
            RaiseOnValueChanged();
        }
    }
}
