/*
 * Creates live production metrics through LiveProductionMetricFactory and checks the events the
 * telemetry backend receives. Scene-based tests open a scene in a fresh temporary folder, record a
 * 0.1 s take of one suited actor, and then end each metric by success, failure, abort, scene close
 * or application exit. A recurring check is that a metric posts only its first outcome: later
 * calls to Succeeded or Failed, and later closes or exits, add no event. The tests run in the
 * non-parallel Telemetry collection because the runtime's events and settings are static.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DorvaTix.Profilers;
using Entities;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation.ClipPlayer;
using Entities.Animator;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Exporters;
using EntityTypes;
using GarmeDor.models.ValueObjects;
using Newtonsoft.Json.Linq;
using Studio2.Scripts.LiveProductionMetrics;
using Studio2.Tests.Entities;
using StudioRuntimes;
using StudioRuntimes.Managers;
using UnityEngine;
using Xunit;

namespace Studio2.Tests.Telemetry
{
    [Collection(TelemetryCollection.NAME)]
    public class LiveProductionMetricsTests
    {
        private static StudioSceneManager NewSceneManager()
        {
            // A new GUID folder per call keeps the scene files of different tests apart.
            var manager = new StudioSceneManager(Path.Combine(Path.GetTempPath(), "studio2-telemetry-" + Guid.NewGuid()));
            StudioRuntimeUnity.RaiseSceneClosedFor(manager);
            return manager;
        }

        /// <summary>Opens a scene with an actor wearing a suit and records a 0.1 s take of it.</summary>
        private static async Task<(IStudioScene scene, IClipPlayer clip)> OpenSceneAndRecord(StudioSceneManager manager)
        {
            var scene = manager.OpenScene(new SceneId("scene-" + Guid.NewGuid()), new ProjectId("project-b3"), "B3 world");
            // The scene holds one animatable actor with a Hips child and one suit paired to it.
            // The export metric later counts 1 actor, 1 suit and 0 gloves from this.
            var actor = new Entity("Actor");
            actor.AddComponent(new AnimatableComponent());
            actor.AddChild(new Entity("Hips"));
            scene.world.AddEntity(actor);
            var suitEntity = new Entity("Suit");
            scene.world.AddEntity(suitEntity);
            var suit = new BodyCaptureLiveAction("Suit", "SP-1", suitEntity) { pairedTarget = actor };
            scene.world.animation.sceneLiveActions.Add(suit);

            // Frames at 1.0 s and 1.1 s are the only ones recorded, so the clip is 1.1 − 1.0 = 0.1
            // s long, the length the export test expects.
            await scene.worldAnimatorController.Record(TimeLong.zero, "Take", new RecordingContext());
            suit.PushFrame(EntityTestWorlds.Frame(1.0, 1f));
            suit.PushFrame(EntityTestWorlds.Frame(1.1, 1.05f));
            var clip = await scene.worldAnimatorController.StopRecording(TimeLong.zero, null, false, false);
            return (scene, clip);
        }

        /// <summary>
        /// Every posted event keeps its metric-specific values under event_properties.
        /// </summary>
        private static JObject Properties(JObject trackedEvent) => (JObject)trackedEvent["event_properties"];

        [Fact]
        public async Task B3_an_export_clip_metric_posts_one_success_with_its_times_and_counts()
        {
            using var backend = new TelemetryBackend();
            var manager = NewSceneManager();
            var (scene, clip) = await OpenSceneAndRecord(manager);
            var context = Guid.NewGuid();

            var metric = LiveProductionMetricFactory.InitiateNewExportClipMetric(scene.sceneId, scene.world, context,
                new ExportOptions { ClipGuidsToExport = new[] { clip.guid } });
            // Failed is called after Succeeded, and the scene is closed after that. Neither adds
            // an event, as the single-event assertion confirms.
            metric.OnExportTaskInitiated();
            await metric.Succeeded();
            await metric.Failed(new IOException("disk full"));
            manager.CloseActiveScene();

            var properties = Properties(backend.Single("exportclip_operation"));
            Assert.Single(backend.Events);
            // is_lpm sits at the top level of the event, not among its properties.
            Assert.True((bool)backend.Single("exportclip_operation")["is_lpm"]);
            Assert.Equal("success", (string)properties["result"]);
            Assert.Equal(2, (int)properties["event_version"]);
            Assert.Equal(context.ToString(), (string)properties["context_id"]);
            Assert.Equal(1, (int)properties["no_clips"]);
            Assert.Equal(1, (int)properties["no_actors"]);
            Assert.Equal(1, (int)properties["no_suits"]);
            Assert.Equal(0, (int)properties["no_gloves"]);
            Assert.Equal(0.1f, (float)properties["total_clip_length_s"], 3);
            // Each clip guid is followed by ", ", so one exported clip yields its guid plus a
            // trailing separator.
            Assert.Equal(clip.guid + ", ", (string)properties["clip_ids"]);
            // The total time must equal run time plus schedule time, to 6 decimal places.
            Assert.Equal((double)properties["time_ms"] + (double)properties["scheduletime_ms"], (double)properties["totaltime_ms"], 6);
        }

        [Fact]
        public async Task A_finish_recording_metric_cancelled_by_closing_the_scene_posts_no_success_afterwards()
        {
            using var backend = new TelemetryBackend();
            var manager = NewSceneManager();
            var (scene, clip) = await OpenSceneAndRecord(manager);
            var metric = LiveProductionMetricFactory.InitiateNewFinishRecordingMetric(scene.sceneId);

            // Closing the scene cancels the pending metric. Its event is posted asynchronously, so
            // the test waits for it before calling Succeeded, which must then post nothing.
            manager.CloseActiveScene();
            TelemetryBackend.WaitUntil(() => backend.Events.Length == 1);
            await metric.Succeeded(clip);

            var properties = Properties(backend.Single("finishrecording_operation"));
            Assert.Equal("cancelled", (string)properties["result"]);
            Assert.Equal("userclosedscene", (string)properties["cancelled_reason"]);
            // A cancelled recording carries no clip id.
            Assert.Null(properties["clip_id"]);
            Assert.Single(backend.Events);
        }

        [Fact]
        public async Task A_failed_recording_posts_the_failure_with_its_exception_and_without_clip_counts()
        {
            using var backend = new TelemetryBackend();
            var manager = NewSceneManager();
            var (scene, _) = await OpenSceneAndRecord(manager);
            var metric = LiveProductionMetricFactory.InitiateNewFinishRecordingMetric(scene.sceneId);

            // The failure records the exception's type name and message. Clip counts such as
            // no_actors stay absent, and closing the scene afterwards adds no cancellation.
            await metric.Failed(new InvalidOperationException("No device is recording"));
            manager.CloseActiveScene();

            var properties = Properties(backend.Single("finishrecording_operation"));
            Assert.Equal("failure", (string)properties["result"]);
            Assert.Equal("InvalidOperationException", (string)properties["exception_type"]);
            Assert.Equal("No device is recording", (string)properties["exception_message"]);
            Assert.Null(properties["no_actors"]);
            Assert.Single(backend.Events);
        }

        [Fact]
        public async Task Quitting_the_application_cancels_the_open_application_metric_with_the_default_properties()
        {
            using var backend = new TelemetryBackend();
            // Default properties given as JSON are merged into each event, so $os shows up below.
            // They are reset in finally because they are static.
            StudioRuntimeUnity.SetDefaultEventProperties("{\"$os\":\"Linux\",\"mp_lib\":\"unity\"}");
            try
            {
                var metric = LiveProductionMetricFactory.InitiateNewOpenApplicationMetric();
                metric.SetAutoLoggedIn();

                // Application exit cancels the metric before Succeeded runs, so the team counts
                // passed to Succeeded never appear.
                await StudioRuntimeUnity.RaiseApplicationExit();
                await metric.Succeeded(1, 2, 3, 4);

                var properties = Properties(backend.Single("applicationopen_operation"));
                Assert.Equal("cancelled", (string)properties["result"]);
                Assert.Equal("userclosedapplication", (string)properties["cancelled_reason"]);
                Assert.True((bool)properties["auto_logged_in"]);
                Assert.Equal("Linux", (string)properties["$os"]);
                Assert.Null(properties["no_teams"]);
                Assert.Single(backend.Events);
            }
            finally
            {
                StudioRuntimeUnity.SetDefaultEventProperties(null);
            }
        }

        [Fact]
        public async Task The_log_count_metric_counts_each_kind_of_message_the_application_logs()
        {
            using var backend = new TelemetryBackend();
            var runtime = new GameObject("StudioRuntimeUnity").AddComponent<StudioRuntimeUnity>();
            // The metric is bound to the runtime component and counts messages logged through
            // Debug until it is posted.
            var metric = LiveProductionMetricFactory.InitiateNewLogCountMetric(runtime);

            // Expected counts are 2 logs, 1 warning, 1 error and 1 exception. LogException counts
            // as an exception, not an error, and the error logged after the post is not counted.
            Debug.Log("one");
            Debug.Log("two");
            Debug.LogWarning("careful");
            Debug.LogError("broken");
            Debug.LogException(new InvalidOperationException("thrown"));
            await metric.CompleteAndPost();
            Debug.LogError("after the post");

            var properties = Properties(backend.Single("logcount_event"));
            Assert.Equal(2, (int)properties["log_count"]);
            Assert.Equal(1, (int)properties["warning_count"]);
            Assert.Equal(1, (int)properties["error_count"]);
            Assert.Equal(1, (int)properties["exception_count"]);
            // Cleanup is not in a finally block, so a failed assertion leaves this runtime object
            // in the scene.
            UnityEngine.Object.DestroyImmediate(runtime.gameObject);
        }

        [Fact]
        public async Task The_internet_connectivity_metric_counts_the_connection_drops()
        {
            using var backend = new TelemetryBackend();
            // The concrete type is needed to call CheckConnectivity directly.
            var connectivity = (InternetConnectivityManager)StudioRuntimeUnity.internetConnectivityManager;
            var metric = LiveProductionMetricFactory.InitiateNewInternetConnectivityMetric(connectivity);

            // The checks go up, down, down, up. Two failed checks in a row count as one drop, so
            // the expected amount is 1.
            Assert.True(await connectivity.CheckConnectivity());
            backend.StopServer();
            Assert.False(await connectivity.CheckConnectivity());
            Assert.False(await connectivity.CheckConnectivity());
            backend.StartServer();
            Assert.True(await connectivity.CheckConnectivity());
            await metric.FinishInternetConnectivityEvent();

            Assert.Equal(1, (int)Properties(backend.Single("internetconnectivity_drops"))["amount"]);
        }

        [Fact]
        public async Task Recording_statistics_count_the_frames_of_each_live_input_and_an_aborted_recording_posts_nothing()
        {
            using var backend = new TelemetryBackend();
            var manager = NewSceneManager();
            var (scene, clip) = await OpenSceneAndRecord(manager);
            var suit = scene.world.animation.sceneLiveActions[0];

            // Two metrics measure the same scene; the first is aborted after one frame and posts
            // nothing even though CompleteAndPost is called on it.
            var aborted = LiveProductionMetricFactory.InitiateNewRecordingStatisticsMetric(scene.sceneId, scene.world);
            var metric = LiveProductionMetricFactory.InitiateNewRecordingStatisticsMetric(scene.sceneId, scene.world);
            // Frames at 2.0, 2.1 and 2.2 s arrive while the second metric measures, giving a
            // frame_count of 3. The 2.3 s frame comes after StopMeasuring and is not counted.
            suit.PushFrame(EntityTestWorlds.Frame(2.0, 1f));
            aborted.Abort();
            suit.PushFrame(EntityTestWorlds.Frame(2.1, 1f));
            suit.PushFrame(EntityTestWorlds.Frame(2.2, 1f));
            metric.StopMeasuring();
            suit.PushFrame(EntityTestWorlds.Frame(2.3, 1f));
            await metric.CompleteAndPost(clip);
            await aborted.CompleteAndPost(clip);
            manager.CloseActiveScene();

            var properties = Properties(backend.Single("recordingstatistics_event"));
            Assert.Equal(1, (int)properties["no_live_inputs"]);
            Assert.Equal(3, (int)properties["frame_count"]);
            Assert.Equal(clip.guid.ToString(), (string)properties["clip_id"]);
            Assert.True((double)properties["avg_frame_rate"] > 0);
            Assert.Single(backend.Events);
        }

        [Fact]
        public async Task A_wifi_settings_metric_that_succeeded_posts_nothing_more_when_the_application_quits()
        {
            using var backend = new TelemetryBackend();
            var metric = LiveProductionMetricFactory.InitiateNewApplyWiFiSettingsMetric();

            // Success is posted first; the exit and the later failure add nothing.
            await metric.Succeeded();
            await StudioRuntimeUnity.RaiseApplicationExit();
            await metric.Failed(new TimeoutException());

            var properties = Properties(backend.Single("applywifisettings_operation"));
            Assert.Equal("success", (string)properties["result"]);
            Assert.True((double)properties["time_ms"] >= 0);
            Assert.Single(backend.Events);
        }
    }
}
