/*
 * Checks that the Mixpanel tracking manager publishes its events to the telemetry backend. One
 * test tracks an error popup with an exception and compares the stack trace, split into numbered
 * properties, against the real trace. The other checks that one track call produces exactly one
 * event with the given values.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using Studio2.Scripts.Managers;
using Studio2.Scripts.UI.MessageBox;
using Xunit;

namespace Studio2.Tests.Telemetry
{
    [Collection(TelemetryCollection.NAME)]
    public class TrackingTests
    {
        private static StudioMixPanelTrackingManager StartTracking()
        {
            var tracking = new StudioMixPanelTrackingManager("test-client");
            tracking.Initialize(new SystemInfo { OperatingSystem = "Linux 6.8", CurrentResolutionWidth = 1920, CurrentResolutionHeight = 1080, Dpi = 96 });
            return tracking;
        }

        /// <summary>
        /// Without inlining, each recursion level keeps its own stack frame, so Level(12) leaves 13
        /// Level frames in the trace.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Level(int depth)
        {
            if (depth == 0)
                throw new InvalidOperationException("deep failure");
            Level(depth - 1);
        }

        [Fact]
        public void B2_an_exception_tracked_with_its_stack_trace_arrives_with_its_first_and_last_stack_lines()
        {
            using var backend = new TelemetryBackend();
            var tracking = StartTracking();
            Exception thrown = null;
            try { Level(12); } catch (Exception e) { thrown = e; }
            // The trace is split on '\n' with any trailing '\r' removed, so its lines match the
            // per-line properties.
            string[] lines = thrown.StackTrace.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToArray();

            tracking.TrackNewErrorMessage(new ErrorMessage { ErrorCode = ErrorCode.DEVICE_BOOST_MODE_TOGGLED_FAILED, ErrorTitle = "Boost mode" }, thrown);

            // Events are published asynchronously, so the test waits for this one to arrive.
            TelemetryBackend.WaitUntil(() => backend.Events.Any(e => (string)e["event_name"] == "error_popup_shown"));
            var props = (JObject)backend.Single("error_popup_shown")["event_properties"];
            Assert.Equal("InvalidOperationException", (string)props["exception_type"]);
            Assert.Equal(lines[0], (string)props["exception_stacktrace_01"]);
            // Property numbers are two-digit and start at 01, so a trace of 14 lines ends in
            // exception_stacktrace_14.
            Assert.Equal(lines[^1], (string)props[$"exception_stacktrace_{lines.Length:D2}"]);
            Assert.Equal("Linux", (string)props["$os"]);
        }

        [Fact]
        public void B2_one_track_call_publishes_one_event_with_its_properties()
        {
            using var backend = new TelemetryBackend();
            var tracking = StartTracking();

            // A countdown of 3 must post countdown_used true and countdown_length 3. Unlike the
            // live production metrics, this event has is_lpm false.
            tracking.TrackRecordingStarted(3);

            TelemetryBackend.WaitUntil(() => backend.Events.Length > 0);
            var props = (JObject)backend.Single("recording_started")["event_properties"];
            Assert.True((bool)props["countdown_used"]);
            Assert.Equal(3, (int)props["countdown_length"]);
            Assert.Single(backend.Events);
            Assert.False((bool)backend.Single("recording_started")["is_lpm"]);
        }
    }
}
