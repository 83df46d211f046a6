/*
 * Shows or hides its own GameObject (a darkening panel) as app states change, such as actor
 * profile editing, recording, calibration, active progress tasks and firmware updates. Each
 * enabled flag subscribes a handler in Awake, and OnDestroy removes the same handlers. Each
 * handler sets the active state from the newest value of its own state alone. So when several
 * flags are on, the most recent change wins, even if another state is still active. The panel
 * starts hidden when disableAtStart is set, and an event can show it again later.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelBlockerDuringStates : MonoBehaviour
{
    /// <summary>
    /// Hides the panel in Start; it stays hidden until a subscribed state turns it on.
    /// </summary>
    [SerializeField]
    private bool disableAtStart = true;

    [SerializeField]
    private Image panelImage;

    [Header("States to darken the panel")]
    [SerializeField]
    private bool darkenOnActorProfileIsOn = true;

    [SerializeField]
    private bool darkenOnRecording = false;

    [SerializeField]
    private bool darkenOnLoadingScreen = true;

    [SerializeField]
    private bool darkenOnCalibration = false;
    
    [SerializeField]
    private bool darkenOnFirmwareUpdate = true;

    /// <summary>
    /// The flags must not change after Awake, because OnDestroy reads them again to decide which
    /// handlers to remove.
    /// </summary>
    private void Awake()
    {
        if (darkenOnActorProfileIsOn)
            StudioUIManager.uiContextManager.isActorProfileEditActive.onValueChanged += IsActorProfileEditActive_onValueChanged;

        if (darkenOnRecording)
            StudioUIManager.uiContextManager.IsRecording.onValueChanged += IsRecording_onValueChanged;

        if (darkenOnCalibration)
            StudioUIManager.uiContextManager.isCalibrationInProgress.onValueChanged += IsCalibrationInProgress_onValueChanged;

        if (darkenOnLoadingScreen)
            StudioUIManager.uiContextManager.totalCurrentlyActiveProgressors.onValueChanged += TotalCurrentlyActiveProgressors_onValueChanged;
        
        if (darkenOnFirmwareUpdate)
            StudioUIManager.uiContextManager.isFirmwareUpdateInProgress.onValueChanged += IsFirmwareUpdateInProgress_onValueChanged;
    }

    /// <summary>
    /// Runs after Awake, so the handlers are already attached when the panel is hidden.
    /// </summary>
    private void Start()
    {
        if (disableAtStart)
            gameObject.SetActive(false);
    }

    /// <summary>
    /// Removes the handlers so the state events no longer call SetActive on a destroyed object.
    /// </summary>
    private void OnDestroy()
    {
        if (darkenOnActorProfileIsOn)
            StudioUIManager.uiContextManager.isActorProfileEditActive.onValueChanged -= IsActorProfileEditActive_onValueChanged;

        if (darkenOnRecording)
            StudioUIManager.uiContextManager.IsRecording.onValueChanged -= IsRecording_onValueChanged;

        if (darkenOnCalibration)
            StudioUIManager.uiContextManager.isCalibrationInProgress.onValueChanged -= IsCalibrationInProgress_onValueChanged;

        if (darkenOnLoadingScreen)
            StudioUIManager.uiContextManager.totalCurrentlyActiveProgressors.onValueChanged -= TotalCurrentlyActiveProgressors_onValueChanged;
        
        if (darkenOnFirmwareUpdate)
            StudioUIManager.uiContextManager.isFirmwareUpdateInProgress.onValueChanged -= IsFirmwareUpdateInProgress_onValueChanged;
    }

    private void IsActorProfileEditActive_onValueChanged(object sender, bool e)
    {
        gameObject.SetActive(e);
    }

    private void IsRecording_onValueChanged(object sender, bool isRecording)
    {
        gameObject.SetActive(isRecording);
    }

    private void IsCalibrationInProgress_onValueChanged(object sender, bool e)
    {
        gameObject.SetActive(e);
    }

    /// <summary>
    /// Any non-zero count shows the panel; only 0 hides it.
    /// </summary>
    private void TotalCurrentlyActiveProgressors_onValueChanged(object sender, int newTotalNumberOfActiveProgressors)
    {
        gameObject.SetActive(newTotalNumberOfActiveProgressors != 0);
    }

    private void IsFirmwareUpdateInProgress_onValueChanged(object sender, bool e)
    {
        gameObject.SetActive(e);
    }
}
