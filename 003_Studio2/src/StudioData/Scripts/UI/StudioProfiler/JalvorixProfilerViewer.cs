/*
 * Developer GUI window that shows live profiler statistics. Initialize must be called first: it
 * stores the log receiver, checks a settings flag, registers with the window manager and may
 * subscribe at once. While subscribed, LateUpdate rebuilds a rich-text report each frame from
 * profiler objects taken from the profiler manager, and Render draws buttons plus that text. The
 * buttons switch subscription on and off and toggle between a compact and a labelled layout, which
 * also changes the window width.
 */
using System.Text;
using DorvaTix;
using DorvaTix.Profilers;
using Jalvorix.Configuration;
using Studio2.Scripts.DependencyInjection;
using UnityEngine;

public class JalvorixProfilerViewer : MonoBehaviour, IDeveloperGUIWindow
{
    /// <summary>
    /// Manager that hands out the profiler instances in Subscribe and takes them back in
    /// Unsubcribe.
    /// </summary>
    [SerializeField] private JalvorixProfilerManager jalvorixProfiler;
    /// <summary>
    /// When true, Initialize subscribes at once; otherwise the report only asks the user to
    /// subscribe until the Subscribe button is pressed.
    /// </summary>
    [SerializeField] private bool subscribeOnInitialize;
    /// <summary>
    /// Chooses the compact report and time format and the narrower window; serialized, so its
    /// starting state comes from the inspector.
    /// </summary>
    [SerializeField] private bool minimised;

    /// <summary>
    /// Set only at the end of a successful Initialize; until then LateUpdate does nothing and
    /// guiText stays unset.
    /// </summary>
    private bool _hasInitialized;

    /// <summary>
    /// Stored before the settings check, and read by the factory lambdas in Subscribe when they
    /// run.
    /// </summary>
    private ILogMessageReceiver _logMessageReceiver;

    #region Profilers

    /// <summary>
    /// All profiler fields are null until the first Subscribe and keep their old references after
    /// Unsubcribe; LateUpdate reads them only while isSubscribed is true.
    /// </summary>
    private GCCollectTimeProfiler gcCollectTimeProfiler;

    private GCCollectGen0AmountProfiler gcCollectGen0AmountProfiler;
    private GCCollectGen1AmountProfiler gcCollectGen1AmountProfiler;
    private GCCollectGen2AmountProfiler gcCollectGen2AmountProfiler;

    private MainThreadTimeProfiler mainThreadTimeProfiler;

    private GCReservedMemoryProfiler gcReservedMemoryProfiler;
    private GCUsedMemoryProfiler gcUsedMemoryProfiler;
    private SystemUsedMemoryProfiler systemUsedMemoryProfiler;
    private TotalReservedMemoryProfiler totalReservedMemoryProfiler;
    private TotalUsedMemoryProfiler totalUsedMemoryProfiler;

    private PlayerLoopTimeProfiler playerLoopTimeProfiler;

    private BatchesCountProfiler batchesCountProfiler;
    private DrawCallsCountProfiler drawCallsCountProfiler;
    private SetPassCallsCountProfiler setPassCallsCountProfiler;
    private CameraRenderTimeProfiler cameraRenderTimeProfiler;
    private TrianglesCountProfiler trianglesCountProfiler;
    private VerticesCountProfiler verticesCountProfiler;

    private LogMessageCountProfiler logMessageCountProfiler;
    private WarningMessageCountProfiler warningMessageCountProfiler;
    private ErrorMessageCountProfiler errorMessageCountProfiler;
    private ExceptionMessageCountProfiler exceptionMessageCountProfiler;

    private FPSProfiler fpsProfiler;
    #endregion

    /// <summary>
    /// Report built in LateUpdate and only read by Render.
    /// </summary>
    private string guiText;

    /// <summary>
    /// Reused on every frame; LateUpdate clears it before appending, so no earlier text carries
    /// over.
    /// </summary>
    private StringBuilder stringBuilder = new StringBuilder();
    /// <summary>
    /// Font sizes put into the size tags made by Header and Section.
    /// </summary>
    private int headerSize = 14;
    private int sectionSize = 12;

    private bool isSubscribed;

    /// <summary>
    /// Built on the first Render from the current skin's label style with richText on, so the size
    /// and b tags show as formatting, not literal text.
    /// </summary>
    private GUIStyle richTextStyle;

    /// <summary>
    /// Arguments are average, min and max in ms, then the profiler's sample capacity.
    /// </summary>
    private const string timeStringFormat = "avg|min|max [#sample] {0}ms | {1}ms | {2}ms [{3}]";
    /// <summary>
    /// Compact form of the same four arguments without labels, used while minimised.
    /// </summary>
    private const string smallTimeStringFormat = "{0}/{1}/{2}ms [{3}]";

    /// <summary>
    /// Runs once from outside; a false settings value leaves the component disabled and
    /// uninitialized.
    /// </summary>
    public void Initialize(ILogMessageReceiver logMessageReceiver)
    {
        _logMessageReceiver = logMessageReceiver;

        // The key defaults to false, so the window stays off unless the setting exists and is
        // true; disabling the component stops Unity from calling LateUpdate.
        if (SettingsManager.Current.GetValue<bool>("JalvorixProfiler.EnableStudioProfilerGUI", false) == false)
        {
            enabled = false;
            return;
        }

        // Needs an active DeveloperGUIWindowManager in the scene; without one FindObjectOfType
        // returns null and this call throws.
        FindObjectOfType<DeveloperGUIWindowManager>().RegisterWindow(this, "Profiler");

        if (subscribeOnInitialize)
        {
            Subscribe();
        }

        // Set last, so the early return above leaves it false.
        _hasInitialized = true;
    }

    /// <summary>
    /// Rebuilds the whole report once per frame; both layouts read the same profilers and differ
    /// only in labels and time format.
    /// </summary>
    private void LateUpdate()
    {
        if (!_hasInitialized)
            return;

        stringBuilder.Clear();
        if (isSubscribed)
        {
            if (minimised)
            {
                stringBuilder.AppendLine(Header("Jalvorix Profiler Window")).AppendLine();
                stringBuilder.AppendLine(Section("Main Stats"));
                stringBuilder.AppendLine("Main Thread: " + GetTimeString(mainThreadTimeProfiler, 2));
                stringBuilder.AppendLine("Player Loop: " + GetTimeString(playerLoopTimeProfiler, 2));
                // Shows average, 1% and 0.1% FPS (the labels the full layout gives them), then the
                // sample capacity in brackets.
                stringBuilder.AppendLine($"FPS: {fpsProfiler.AverageFPS} | {fpsProfiler.OnePercentFPS} | {fpsProfiler.Zero1PercentFps} [{fpsProfiler.m_fpsSamplesCapacity}]");
                stringBuilder.AppendLine($"Logs: {logMessageCountProfiler.currentValue}l | {warningMessageCountProfiler.currentValue}w | {errorMessageCountProfiler.currentValue}er | {exceptionMessageCountProfiler.currentValue}ex");
                stringBuilder.AppendLine();
                stringBuilder.AppendLine(Section("Garbage Collection"));
                stringBuilder.AppendLine("Collect Time: " + GetTimeString(gcCollectTimeProfiler, 2));
                stringBuilder.AppendLine($"Collections: {gcCollectGen0AmountProfiler.currentValue} | {gcCollectGen1AmountProfiler.currentValue} | {gcCollectGen2AmountProfiler.currentValue}");
                stringBuilder.AppendLine();
                stringBuilder.AppendLine(Section("Memory"));
                // Dividing by 1024 * 1024 (1,048,576) gives the MB figure, so 3,145,728 shows as
                // 3; system reserved memory is always printed as N/A.
                stringBuilder.AppendLine($"System: {systemUsedMemoryProfiler.currentValue / (1024 * 1024)} MB | N/A");
                stringBuilder.AppendLine($"GC: {gcUsedMemoryProfiler.currentValue / (1024 * 1024)} MB | {gcReservedMemoryProfiler.currentValue / (1024 * 1024)} MB");
                stringBuilder.AppendLine($"Total: {totalUsedMemoryProfiler.currentValue / (1024 * 1024)} MB | {totalReservedMemoryProfiler.currentValue / (1024 * 1024)} MB");
                stringBuilder.AppendLine();
                stringBuilder.AppendLine(Section("Rendering"));
                stringBuilder.AppendLine("Camera Render: " + GetTimeString(cameraRenderTimeProfiler, 4));
                // The three counts share one line: the first two use Append with a trailing space
                // and only SetPass ends the line.
                stringBuilder.Append($"Batches: {batchesCountProfiler.currentValue} ");
                stringBuilder.Append($"Draw Calls: {drawCallsCountProfiler.currentValue} ");
                stringBuilder.AppendLine($"SetPass Calls: {setPassCallsCountProfiler.currentValue}");
                // Dividing by 1000 and formatting with F2 shows thousands, so 123456 triangles
                // print as 123.46K.
                stringBuilder.AppendLine($"Triangles: {trianglesCountProfiler.currentValue / 1000f:F2}K Vertices: {verticesCountProfiler.currentValue / 1000f:F2}K");
            }
            else
            {
                stringBuilder.AppendLine(Header("Jalvorix Profiler Window")).AppendLine();
                stringBuilder.AppendLine(Section("Main Stats"));
                stringBuilder.AppendLine("Main Thread: " + GetTimeString(mainThreadTimeProfiler, 2));
                stringBuilder.AppendLine("Player Loop: " + GetTimeString(playerLoopTimeProfiler, 2));
                stringBuilder.AppendLine($"FPS: avg | 1% | 0.1% [#samples] {fpsProfiler.AverageFPS} | {fpsProfiler.OnePercentFPS} | {fpsProfiler.Zero1PercentFps} [{fpsProfiler.m_fpsSamplesCapacity}]");
                stringBuilder.AppendLine($"Logs: log | warning | error | exception {logMessageCountProfiler.currentValue} | {warningMessageCountProfiler.currentValue} | {errorMessageCountProfiler.currentValue} | {exceptionMessageCountProfiler.currentValue}");
                stringBuilder.AppendLine();
                stringBuilder.AppendLine(Section("Garbage Collection"));
                stringBuilder.AppendLine("Collect Time: " + GetTimeString(gcCollectTimeProfiler, 2));
                stringBuilder.AppendLine($"Collections: gen 0 | 1 | 2 {gcCollectGen0AmountProfiler.currentValue} | {gcCollectGen1AmountProfiler.currentValue} | {gcCollectGen2AmountProfiler.currentValue}");
                stringBuilder.AppendLine();
                stringBuilder.AppendLine(Section("Memory"));
                stringBuilder.AppendLine($"System Used | Reserved Memory: {systemUsedMemoryProfiler.currentValue / (1024 * 1024)} MB | N/A");
                stringBuilder.AppendLine($"GC Used | Reserved Memory: {gcUsedMemoryProfiler.currentValue / (1024 * 1024)} MB | {gcReservedMemoryProfiler.currentValue / (1024 * 1024)} MB");
                stringBuilder.AppendLine($"Total Used | Reserved Memory: {totalUsedMemoryProfiler.currentValue / (1024 * 1024)} MB | {totalReservedMemoryProfiler.currentValue / (1024 * 1024)} MB");
                stringBuilder.AppendLine();
                stringBuilder.AppendLine(Section("Rendering"));
                stringBuilder.AppendLine("Camera Render: " + GetTimeString(cameraRenderTimeProfiler, 4));
                stringBuilder.Append($"Batches: {batchesCountProfiler.currentValue} ");
                stringBuilder.Append($"Draw Calls: {drawCallsCountProfiler.currentValue} ");
                stringBuilder.AppendLine($"SetPass Calls: {setPassCallsCountProfiler.currentValue}");
                stringBuilder.AppendLine($"Triangles: {trianglesCountProfiler.currentValue / 1000f:F2}K Vertices: {verticesCountProfiler.currentValue / 1000f:F2}K");
            }
       }
        else
        {
            // Shown while not subscribed, since the profiler fields may be null or no longer
            // subscribed.
            stringBuilder.AppendLine(Header("Jalvorix Profiler Window")).AppendLine();
            stringBuilder.AppendLine("Please subscribe first.");
        }

        // Converted to a string once per frame, so Render, which may run several times a frame,
        // only draws this cached text.
        guiText = stringBuilder.ToString();
    }

    /// <summary>
    /// Wraps text in Unity rich-text size and bold tags; the result only shows as formatting
    /// through richTextStyle.
    /// </summary>
    private string Header(string text)
    {
        return $"<size={headerSize}><b>{text}</b></size>";
    }

    private string Section(string text)
    {
        return $"<size={sectionSize}><b>{text}</b></size>";
    }

    /// <summary>
    /// Asks the manager for one profiler of each type and stores it; isSubscribed is set last, so
    /// LateUpdate starts reading the fields only after all of them are assigned.
    /// </summary>
    private void Subscribe()
    {
        gcCollectTimeProfiler = jalvorixProfiler.Subscribe<GCCollectTimeProfiler>();

        gcCollectGen0AmountProfiler = jalvorixProfiler.Subscribe<GCCollectGen0AmountProfiler>();
        gcCollectGen1AmountProfiler = jalvorixProfiler.Subscribe<GCCollectGen1AmountProfiler>();
        gcCollectGen2AmountProfiler = jalvorixProfiler.Subscribe<GCCollectGen2AmountProfiler>();

        mainThreadTimeProfiler = jalvorixProfiler.Subscribe<MainThreadTimeProfiler>();

        gcReservedMemoryProfiler = jalvorixProfiler.Subscribe<GCReservedMemoryProfiler>();
        gcUsedMemoryProfiler = jalvorixProfiler.Subscribe<GCUsedMemoryProfiler>();
        systemUsedMemoryProfiler = jalvorixProfiler.Subscribe<SystemUsedMemoryProfiler>();
        totalReservedMemoryProfiler = jalvorixProfiler.Subscribe<TotalReservedMemoryProfiler>();
        totalUsedMemoryProfiler = jalvorixProfiler.Subscribe<TotalUsedMemoryProfiler>();

        playerLoopTimeProfiler = jalvorixProfiler.Subscribe<PlayerLoopTimeProfiler>();

        batchesCountProfiler = jalvorixProfiler.Subscribe<BatchesCountProfiler>();
        drawCallsCountProfiler = jalvorixProfiler.Subscribe<DrawCallsCountProfiler>();
        setPassCallsCountProfiler = jalvorixProfiler.Subscribe<SetPassCallsCountProfiler>();
        cameraRenderTimeProfiler = jalvorixProfiler.Subscribe<CameraRenderTimeProfiler>();
        trianglesCountProfiler = jalvorixProfiler.Subscribe<TrianglesCountProfiler>();
        verticesCountProfiler = jalvorixProfiler.Subscribe<VerticesCountProfiler>();

        // The four log counters get a factory lambda that builds them with the stored log
        // receiver; the other profilers are created by the manager.
        logMessageCountProfiler = jalvorixProfiler.Subscribe<LogMessageCountProfiler>(() => new LogMessageCountProfiler(_logMessageReceiver));
        warningMessageCountProfiler = jalvorixProfiler.Subscribe<WarningMessageCountProfiler>(() => new WarningMessageCountProfiler(_logMessageReceiver));
        errorMessageCountProfiler = jalvorixProfiler.Subscribe<ErrorMessageCountProfiler>(() => new ErrorMessageCountProfiler(_logMessageReceiver));
        exceptionMessageCountProfiler = jalvorixProfiler.Subscribe<ExceptionMessageCountProfiler>(() => new ExceptionMessageCountProfiler(_logMessageReceiver));

        fpsProfiler = jalvorixProfiler.Subscribe<FPSProfiler>();

        isSubscribed = true;
    }

    /// <summary>
    /// Gives every stored profiler back to the manager and clears isSubscribed, so the next
    /// LateUpdate shows the subscribe prompt instead of the stats.
    /// </summary>
    private void Unsubcribe()
    {
        jalvorixProfiler.Unsubscribe(gcCollectTimeProfiler);

        jalvorixProfiler.Unsubscribe(gcCollectGen0AmountProfiler);
        jalvorixProfiler.Unsubscribe(gcCollectGen1AmountProfiler);
        jalvorixProfiler.Unsubscribe(gcCollectGen2AmountProfiler);

        jalvorixProfiler.Unsubscribe(mainThreadTimeProfiler);

        jalvorixProfiler.Unsubscribe(gcReservedMemoryProfiler);
        jalvorixProfiler.Unsubscribe(gcUsedMemoryProfiler);
        jalvorixProfiler.Unsubscribe(systemUsedMemoryProfiler);
        jalvorixProfiler.Unsubscribe(totalReservedMemoryProfiler);
        jalvorixProfiler.Unsubscribe(totalUsedMemoryProfiler);

        jalvorixProfiler.Unsubscribe(playerLoopTimeProfiler);

        jalvorixProfiler.Unsubscribe(batchesCountProfiler);
        jalvorixProfiler.Unsubscribe(drawCallsCountProfiler);
        jalvorixProfiler.Unsubscribe(setPassCallsCountProfiler);
        jalvorixProfiler.Unsubscribe(cameraRenderTimeProfiler);
        jalvorixProfiler.Unsubscribe(trianglesCountProfiler);
        jalvorixProfiler.Unsubscribe(verticesCountProfiler);

        jalvorixProfiler.Unsubscribe(logMessageCountProfiler);
        jalvorixProfiler.Unsubscribe(warningMessageCountProfiler);
        jalvorixProfiler.Unsubscribe(errorMessageCountProfiler);
        jalvorixProfiler.Unsubscribe(exceptionMessageCountProfiler);

        jalvorixProfiler.Unsubscribe(fpsProfiler);

        isSubscribed = false;
    }

    /// <summary>
    /// Scales each sample value by 0.000001 before printing it as ms, so 16,600,000 shows as 16.60
    /// with two decimals; camera render time asks for four.
    /// </summary>
    private string GetTimeString(BaseTimeProfiler timeProfiler, int decimals = 2)
    {
        return string.Format(minimised ? smallTimeStringFormat : timeStringFormat,
            (timeProfiler.GetAverageInSamples() * 0.000001f).ToString($"F{decimals}") ?? "",
            (timeProfiler.GetMinInSamples() * 0.000001f).ToString($"F{decimals}") ?? "",
            (timeProfiler.GetMaxInSamples() * 0.000001f).ToString($"F{decimals}") ?? "",
            timeProfiler.sampleCapacity);
    }

    /// <summary>
    /// Compact layout is 290 wide and full layout 480; the height is 342 in both.
    /// </summary>
    public Vector2 GetWindowSize()
    {
        return new Vector2(minimised ? 290 : 480, 342f);
    }

    /// <summary>
    /// Draws a 20-high button row at the top of drawRect and the cached report below it.
    /// </summary>
    public void Render(Rect drawRect)
    {
        if (richTextStyle == null)
        {
            richTextStyle = new GUIStyle(GUI.skin.label)
            {
                richText = true
            };
        }
        
        // Horizontal cursor for the button row, starting at the window's left edge.
        float offsetX = drawRect.x;
        
        if (isSubscribed && GUI.Button(new Rect(offsetX, drawRect.y, 100, 20), "Unsubscribe"))
        {
            Unsubcribe();
        }
        if (!isSubscribed && GUI.Button(new Rect(offsetX, drawRect.y, 80, 20), "Subscribe"))
        {
            Subscribe();
        }

        // Moves past the subscribe button, whose width is 100 for Unsubscribe or 80 for Subscribe,
        // judged by the state after any click above.
        offsetX += isSubscribed ? 100 : 80;
        if (minimised && GUI.Button(new Rect(offsetX, drawRect.y, 80, 20), "Maximise"))
        {
            minimised = false;
        }
        if (!minimised && GUI.Button(new Rect(offsetX, drawRect.y, 80, 20), "Minimise"))
        {
            minimised = true;
        }

        // Starts 20 below the top and is 20 shorter, so the text sits under the button row.
        GUI.Label(new Rect(drawRect.x, drawRect.y + 20, drawRect.width, drawRect.height - 20), guiText, richTextStyle);
    }
}
