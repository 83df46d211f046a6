/*
 * Occasionally asks the user to rate a recorded clip when clip isolation mode is entered. Clips
 * become eligible through AddClipToBeRated. Each time isolation starts with feedback enabled and
 * an eligible active clip, the panel opens with a probability that grows ten points per attempt,
 * until the panel closes and resets it. Rating swaps the ratings view for a response view, closes
 * the panel after two seconds, removes the clip from the eligible list and reports the rating to
 * tracking.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Views.SceneView;
using Entities.Abstractions.Helper;
using Entities.Animation.ClipPlayer;
using Jalvorix.Smartsuit.Studio;
using Serilog;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using UnityEngine;
using Random = System.Random;

namespace Assets.Studio2.Scripts.Views.RecordedClipRatingPanel
{
    public class RecordedClipRatingPanel : FloatingPanel
    {
        /// <summary>
        /// Entries are not deduplicated: AddClipToBeRated appends on every call, and each rating
        /// removes only one occurrence.
        /// </summary>
        private List<Guid> _clipsToRate = new List<Guid>();
        private const int MAX_PROBABILITY = 100; //100%
        private const int INITIAL_PROBABILITY = 40; //40%
        private const int PROBABILITY_INCREASE_STEP = 10; //10%
        private int _probabilityToShow = INITIAL_PROBABILITY;

        [SerializeField]
        private GameObject RatingsContainer;

        [SerializeField]
        private GameObject ResponseContainer;

        private Random _random = new Random();

        private IClipPlayer _clipBeingRated;

        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        IStudioMixPanelTrackingManager _mixPanelTrackingManager;

        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.RECORDED_CLIP_RATING_PANEL;

        private ILogger _logger;
        
        protected override void Awake()
        {
            base.Awake();
            _logger = global::Entities.Abstractions.Helper.Logger.GetLogger<RecordedClipRatingPanel>().WithUnityContext(this);
            // This handler stays subscribed for the panel's whole lifetime, not just while it is
            // open, because the decision to open the panel is made in it.
            StudioUIManager.uiContextManager.IsInClipIsolationMode.onValueChanged +=
                IsInClipIsolationMode_onValueChanged;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            StudioUIManager.uiContextManager.IsInClipIsolationMode.onValueChanged -=
                IsInClipIsolationMode_onValueChanged;
        }

        protected override void OnPanelClose()
        {
            base.OnPanelClose();
            ResetPanel();
        }

        private void IsInClipIsolationMode_onValueChanged(object sender, bool isInIsolationMode)
        {
            // Any isolation change while the panel is visible, entering or leaving, closes the
            // panel and skips the open attempt.
            if (IsVisible)
            {
                CloseFloatingPanel();
                return;
            }
            if (isInIsolationMode && StudioRuntimeUnity.playerPrefs.studioSettingsOptions.IsUserFeedbackEnabled)
            {
                TryOpenFloatingPanel();
            }
        }

        public void AddClipToBeRated(Guid clipGuid)
        {
            _clipsToRate.Add(clipGuid);
        }
       
    
        private void TryOpenFloatingPanel()
        {
            if (ScenePresenter.instance.ActiveClip == null || !_clipsToRate.Contains(ScenePresenter.instance.ActiveClip.guid))
            {
                return;
            }
            
            // Next(100) yields 0 to 99, so the initial threshold of 40 shows the panel for 41 of
            // the 100 values. After six increments the threshold reaches 100 and the panel always
            // shows.
            if (_random.Next(MAX_PROBABILITY) <= _probabilityToShow)
            {
                _clipBeingRated = ScenePresenter.instance.ActiveClip;
                OpenFloatingPanel();
            }

            // The probability rises on every eligible attempt, whether or not the panel was shown;
            // only ResetPanel on close brings it back to 40.
            _probabilityToShow += PROBABILITY_INCREASE_STEP; //increase Probability for the next clip isolation
        }

        private IEnumerator OnClipRated()
        {
            RatingsContainer.SetActive(false);
            ResponseContainer.SetActive(true);
            
            yield return new WaitForSeconds(2);
            CloseFloatingPanel();
        }

        private void ResetPanel()
        {
            // This runs on every close, so the probability restarts at 40 after a shown panel and
            // the views are ready for the next open.
            _clipBeingRated = null;
            _probabilityToShow = INITIAL_PROBABILITY;
            RatingsContainer.SetActive(true);
            ResponseContainer.SetActive(false);
        }

        public void RateRecordedClip(bool positiveRating)
        {
            // The coroutine starts before the null check, so the response view shows and the panel
            // closes even when no clip is recorded.
            StartCoroutine(OnClipRated());
            
            if (_clipBeingRated == null)
            {
                _logger.Error("Rated clip is empty or isn't contained in the clipsToRate list");
                return;
            }

            if (_clipsToRate.Contains(_clipBeingRated.guid))
            {
                _clipsToRate.Remove(_clipBeingRated.guid);
            }
            _mixPanelTrackingManager.TrackRecordedClipRating(_clipBeingRated, positiveRating);
        }
    }
}
