/*
 * Works as a stopwatch that adds frame time while running and writes it as mm:ss:ff to a text
 * field every frame. An optional one-shot event fires the first frame the time reaches the
 * trigger. Stopping resets the time to zero.
 */
using System;
using TMPro;
using UnityEngine;

public class LocalTimer : MonoBehaviour
{
    public TMP_Text currentTimeText;

    public bool stopwatchActive { get; private set; }
    public float currentTime { get; private set; }

    private float triggerAtSeconds;

    public event EventHandler<float> onSecondsTimerReached;
    
    void Start()
    {
        currentTime = 0f;

    }

    void Update()
    {
        if (!stopwatchActive)
            return;

        currentTime += Time.deltaTime;
        SetCurrentTimeText();
        
        // timer trigger
        if (triggerAtSeconds > 0 && currentTime >= triggerAtSeconds)
        {
            // Fires once, then the trigger is cleared; call SetTimerEvent again to re-arm it.
            // Stopping does not clear a pending trigger.
            onSecondsTimerReached?.Invoke(this, triggerAtSeconds);
            triggerAtSeconds = 0;
        }
    }

    public void SetTimerEvent(float atSeconds)
    {
        triggerAtSeconds = atSeconds;
    }

    public void SetStopwatch(bool value)
    {
        if(value)
            StartStopWatch();
        else
            StopStopwatch();
    }

    //stop watch
    public void StartStopWatch()
    {
        stopwatchActive = true;
    }

    public void StopStopwatch()
    {
        stopwatchActive = false;
        // Stopping resets rather than pauses, and the text shows 00:00:00 right away.
        currentTime = 0f;
        SetCurrentTimeText();

    }

    private void SetCurrentTimeText()
    {
        // Shows minutes, seconds and hundredths. 75.5 s gives "01:15:50", and hours are dropped,
        // so 3725 s gives "02:05:00".
        currentTimeText.text = TimeSpan.FromSeconds(currentTime).ToString(@"mm\:ss\:ff");
    }
}
