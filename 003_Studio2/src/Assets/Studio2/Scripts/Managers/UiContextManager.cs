/*
 * Keeps the studio's UI state in private EventVariable fields exposed through IEventVariable
 * properties, and derives one UiContext value from the canvas, the dashboard panel, the two
 * library screens and clip isolation mode. Setters for those inputs recompute the context through
 * UpdateUiContext. The recording, calibration, firmware, actor-profile and loader flags only feed
 * the BlockActionInStates and IsCalibrationAllowed checks. The constructor subscribes to canvas
 * and dashboard panel changes and to this class's own scene-tab event so each also recomputes the
 * context, and Dispose removes those three handlers. GetUiContext reads only current values, so
 * extra recomputations give the same result.
 */
using System;
using Entities;
using Entities.Abstractions.Generics;
using JalvorixSession.models;
using Studio2.Scripts.Views.LibraryView;
using StudioRuntimes;
using StudioRuntimes.Analytics;
using EntityMathematics;

namespace Studio2.Scripts.Managers
{
    /// <summary>
    /// This class manages the state of the UI context.
    /// UI context is determined by many factors, including the states of:
    /// - The High-level View
    /// - Recording / Playback state
    /// </summary>
    public class UiContextManager : IDisposable
    {
        public enum UiContext
        {
            Undefined,
            DefaultContext, 
            DashboardContext,
            DashboardProjectsContext,
            DashboardScenesContext,
            SceneContext,
            LiveViewContext,
            ClipViewContext,
            MotionLibraryContext,
            LibraryAssetPreviewContext,
        }
        
        // UI Context Properties
        public IEventVariable<UiContext> uiContext => _uiContext;
        public IEventVariable<MainStudioCanvas> mainStudioCanvas => _mainStudioCanvas;
        public IEventVariable<bool> sceneInReadOnlyMode => _sceneInReadOnlyMode;
        public IEventVariable<DashboardPanelsEnum> selectedDashboardPanelView => _selectedDashboardPanelView;
        public IEventVariable<LibraryUiManager.LibraryViews> selectedMotionLibraryScreen => _selectedMotionLibraryScreen;
        public IEventVariable<LibraryUiManager.LibraryViews> selectedTeamLibraryScreen => _selectedTeamLibraryScreen;
        public IEventVariable<bool> isInPresentationMode => _isInPresentationMode;
        public IEventVariable<bool> isActorProfileEditActive => _isActorProfileEditActive;
        public IEventVariable<bool> isCalibrationInProgress => _isCalibrationInProgress;
        public IEventVariable<bool> isFirmwareUpdateInProgress => _isFirmwareUpdateInProgress;
        public IEventVariable<int> totalCurrentlyActiveProgressors => _totalCurrentlyActiveProgressors;
        public IEventVariable<bool> IsInClipIsolationMode => _isInClipIsolationMode;
        public IEventVariable<bool> IsRecording => _isRecording;

        private EventVariable<bool> _isFirmwareUpdateInProgress = new EventVariable<bool>(false);
        /// <summary>
        /// Starts at DashboardContext, which is what GetUiContext returns for the initial Dashboard
        /// canvas and Home panel, so the value is consistent before the first recompute.
        /// </summary>
        private EventVariable<UiContext> _uiContext = new EventVariable<UiContext>(UiContext.DashboardContext);
        private EventVariable<MainStudioCanvas> _mainStudioCanvas = new EventVariable<MainStudioCanvas>(MainStudioCanvas.Dashboard);
        private EventVariable<bool> _sceneInReadOnlyMode = new EventVariable<bool>(false);
        private EventVariable<DashboardPanelsEnum> _selectedDashboardPanelView = new EventVariable<DashboardPanelsEnum>(DashboardPanelsEnum.Home);
        private EventVariable<LibraryUiManager.LibraryViews> _selectedMotionLibraryScreen = new EventVariable<LibraryUiManager.LibraryViews>(LibraryUiManager.LibraryViews.MotionLibraryDashboard);
        private EventVariable<LibraryUiManager.LibraryViews> _selectedTeamLibraryScreen = new EventVariable<LibraryUiManager.LibraryViews>(LibraryUiManager.LibraryViews.SearchResults);
        private EventVariable<bool> _isInPresentationMode = new EventVariable<bool>(false);
        private EventVariable<bool> _isActorProfileEditActive = new EventVariable<bool>(false);
        private EventVariable<bool> _isCalibrationInProgress = new EventVariable<bool>(false);
        /// <summary>
        /// No initial value, so the loader count starts at 0; UpdateNumberOfCurrentlyVisibleLoaders
        /// keeps it from going below 0.
        /// </summary>
        private EventVariable<int> _totalCurrentlyActiveProgressors = new EventVariable<int>();
        private EventVariable<bool> _isInClipIsolationMode = new EventVariable<bool>(false);
        private EventVariable<bool> _isRecording = new EventVariable<bool>(false);

        // Events
        public event EventHandler<string> onSceneTabClicked;

        public UiContextManager()
        {
            // Subscribe to any high-level changes that would override more detailed UI context
            mainStudioCanvas.onValueChanged += MainStudioCanvas_onValueChanged; 
            selectedDashboardPanelView.onValueChanged += SelectedDashboardPanel_onValueChanged; 
            // Added in the constructor before any outside code can subscribe, so this handler runs
            // first when FireOnSceneTabClickedEvent invokes the event.
            onSceneTabClicked += StudioUIManager_onSceneTabClicked;
        }

        /// <summary>
        /// Removes exactly the three handlers added in the constructor; the EventVariable fields
        /// themselves are left as they are.
        /// </summary>
        public void Dispose()
        {
            mainStudioCanvas.onValueChanged -= MainStudioCanvas_onValueChanged; 
            selectedDashboardPanelView.onValueChanged -= SelectedDashboardPanel_onValueChanged; 
            onSceneTabClicked -= StudioUIManager_onSceneTabClicked;
        }
        
        // -------------------------------------
        // PUBLIC INTERFACE
        // -------------------------------------
        
        /// <summary>
        /// Based on the currently selected High-Level view and other states, this will update the UI Context indicator
        /// </summary>
        public void SetMainStudioCanvas(MainStudioCanvas value)
        {
            // Reselecting the current canvas skips the recompute, since no input to GetUiContext
            // changed, but RaiseEvent still notifies listeners of the unchanged value.
            if (_mainStudioCanvas.Value != value)
            {
                _mainStudioCanvas.Value = value;
                UpdateUiContext();
            }
            else
            {
                _mainStudioCanvas.RaiseEvent();
            }
        }
        
        public void SetSceneReadOnlyMode(bool inReadOnlyMode)
        {
            // Read-only mode is not an input to GetUiContext, so changing it leaves the context as
            // it is.
            _sceneInReadOnlyMode.Value = inReadOnlyMode;
        }
        
        /// <summary>
        /// Based on the currently selected Dashboard window, this will update the UI Context indicator
        /// </summary>
        public void SetDashboardPanel(DashboardPanelsEnum panel)
        {
            if (_selectedDashboardPanelView.Value != panel)
            {
                _selectedDashboardPanelView.Value = panel;
                UpdateUiContext();
            }
            else
            {
                _selectedDashboardPanelView.RaiseEvent();
            }
        }
        
        public void SetMotionLibraryScreen(LibraryUiManager.LibraryViews libraryView)
        {
            // Only affects the context while the Dashboard canvas shows the MotionLibrary panel;
            // otherwise GetUiContext ignores this screen.
            if (_selectedMotionLibraryScreen.Value != libraryView)
            {
                _selectedMotionLibraryScreen.Value = libraryView;
                UpdateUiContext();
            }
            else
            {
                _selectedMotionLibraryScreen.RaiseEvent();
            }
        }
        
        public void SetTeamLibraryScreen(LibraryUiManager.LibraryViews libraryView)
        {
            // Only matters for the context while the Dashboard canvas shows the TeamLibrary panel.
            if (_selectedTeamLibraryScreen.Value != libraryView)
            {
                _selectedTeamLibraryScreen.Value = libraryView;
                UpdateUiContext();
            }
            // Unlike the other screen setters, RaiseEvent runs in both cases, so listeners get an
            // explicit notification even right after the value changed.
            _selectedTeamLibraryScreen.RaiseEvent();
        }

        public void SetIsInClipIsolationMode(bool value)
        {
            // No equality check here: the value is written and the context recomputed on every
            // call. The flag only affects the context when the canvas is not Dashboard.
            _isInClipIsolationMode.Value = value;
            UpdateUiContext();
        }

        public void SetIsRecording(bool value)
        {
            // Recording does not change the context; it is read by BlockActionInStates and
            // IsCalibrationAllowed.
            _isRecording.Value = value;
        }
        
        public void SetIsInPresentationMode(bool value)
        {
            _isInPresentationMode.Value = value;
        }
        
        public void TogglePresentationMode()
        {
            // We can't enter presentation mode in certain states 
            var notAllowedToToggleInState = BlockActionInStates(allowWhileCalibrating: false, allowWhileEditingActorProfile: false, allowWhileLoading: false,allowWhileRecording: true, allowWhileUpdatingFirmware: false);
            if (notAllowedToToggleInState)
            {
                return;
            }

            SetIsInPresentationMode(!isInPresentationMode.Value);
        }
        
        public void SetIsInCalibrationMode(bool value)
        {
            _isCalibrationInProgress.Value = value;
        }
        
        public void SetIsInFirmwareUpdateMode(bool value)
        {
            _isFirmwareUpdateInProgress.Value = value;
        }
        
        public void SetIsActorProfileEditActive(bool value)
        {
            _isActorProfileEditActive.Value = value;
        }

        /// <summary>
        /// Each allow flag exempts one state; checks run in a fixed order and the first active,
        /// non-exempt state returns true. Example: recording with allowWhileRecording true and no
        /// loaders, firmware update, calibration or profile edit returns false; the same with
        /// allowWhileRecording false returns true.
        /// </summary>
        public bool BlockActionInStates(bool allowWhileLoading = false, bool allowWhileUpdatingFirmware = false, bool allowWhileRecording = false, bool allowWhileCalibrating = false, bool allowWhileEditingActorProfile = false)
        {
            // Any positive loader count blocks, however many loaders are running.
            if (!allowWhileLoading && totalCurrentlyActiveProgressors.Value > 0)
            {
                return true;
            }
            
            if (!allowWhileUpdatingFirmware && isFirmwareUpdateInProgress.Value)
            {
                return true;
            }
            
            if (!allowWhileRecording && IsRecording.Value)
            {
                return true;
            }
            
            if (!allowWhileCalibrating && isCalibrationInProgress.Value)
            {
                return true;
            }

            if (!allowWhileEditingActorProfile && isActorProfileEditActive.Value)
            {
                return true;
            }

            return false;
        }

        public bool IsCalibrationAllowed()
        {
            // Differs from BlockActionInStates: loaders, firmware updates and actor-profile edits
            // do not block here, while recording, clip isolation mode or a calibration already
            // running do.
            return !IsRecording.Value && !IsInClipIsolationMode.Value && !isCalibrationInProgress.Value;
        }
        
        /// <summary>
        /// Keeps track of how many tasks are currently fetching data in the background, which are important for the UI Context indicator.
        /// We need to count this to avoid issue with multiple loaders happening at the same time.
        /// Use positive int to add, negative int to remove.
        /// </summary>
        public void UpdateNumberOfCurrentlyVisibleLoaders(int numberOfLoadersToAddOrRemove)
        {
            // Adds the signed delta and clamps the sum at 0, so extra removals cannot make the
            // count negative. Example: a count of 1 with an argument of -3 gives -2, stored as 0;
            // a later +1 then gives 1.
            _totalCurrentlyActiveProgressors.Value = Mathf.Clamp(totalCurrentlyActiveProgressors.Value + numberOfLoadersToAddOrRemove, 0, int.MaxValue);
        }
        
        /// <summary>
        /// This is an event to other code that a tab in the studio top tab browser has been clicked
        /// </summary>
        public void FireOnSceneTabClickedEvent(string clickedTabSceneId)
        {
            // The sender is passed as null, so handlers must not rely on it; the clicked scene id
            // travels as the event argument.
            onSceneTabClicked?.Invoke(null, clickedTabSceneId);
        }

        // -------------------------------------
        // INTERNAL MANAGEMENT
        // -------------------------------------

        private void MainStudioCanvas_onValueChanged(object sender, MainStudioCanvas e)
        {
            UpdateUiContext();
        }
        
        private void SelectedDashboardPanel_onValueChanged(object sender, DashboardPanelsEnum e)
        {
            UpdateUiContext();
        }

        private void StudioUIManager_onSceneTabClicked(object sender, string e)
        {
            UpdateUiContext();
        }

        /// <summary>
        /// Public so callers can force a recompute; it overwrites the context with whatever
        /// GetUiContext returns for the current inputs.
        /// </summary>
        public void UpdateUiContext()
        {
            _uiContext.Value = GetUiContext();
        }

        /// <summary>
        /// To determine the context, first we need to determine which high level view we are dealing with.
        /// Then we have to look to see which detailed library/clip state might be overriding the main context
        /// </summary>
        private UiContext GetUiContext()
        {
            // Example: the Dashboard canvas with the TeamLibrary panel and FullScreenPreview as
            // the team screen gives LibraryAssetPreviewContext; any other team screen gives
            // MotionLibraryContext, as the MotionLibrary panel does.
            switch (mainStudioCanvas.Value)
            {
                case MainStudioCanvas.Dashboard:
                    switch (selectedDashboardPanelView.Value)
                    {
                        case DashboardPanelsEnum.Projects:
                            return UiContext.DashboardProjectsContext;
                        case DashboardPanelsEnum.SingleProject:
                            return UiContext.DashboardScenesContext;
                        case DashboardPanelsEnum.MotionLibrary:
                            return selectedMotionLibraryScreen.Value == LibraryUiManager.LibraryViews.FullScreenPreview ? UiContext.LibraryAssetPreviewContext : UiContext.MotionLibraryContext;
                        case DashboardPanelsEnum.TeamLibrary:
                            return selectedTeamLibraryScreen.Value == LibraryUiManager.LibraryViews.FullScreenPreview ? UiContext.LibraryAssetPreviewContext : UiContext.MotionLibraryContext;
                        // Every other panel, including Home, falls back to DashboardContext.
                        default:
                            return UiContext.DashboardContext;
                    }
                // Every canvas other than Dashboard lands here, and only in this branch does clip
                // isolation matter; in the Dashboard branch it is ignored.
                default:
                    if (IsInClipIsolationMode.Value)
                    {
                        return UiContext.ClipViewContext;
                    }
                    
                    return UiContext.LiveViewContext;
            }
        }
    }
}
