/*
 * Records telemetry for one clip export operation and posts it once as a success, failure or
 * cancellation. Initiate builds a nested container that starts a stopwatch and subscribes to
 * application exit and, unless cross-scene exports are enabled, to scene close; both events route
 * back into Cancelled. OnExportTaskInitiated splits the elapsed time into a scheduling phase and
 * an operation phase. Whichever of Succeeded, Failed or Cancelled runs first wins an atomic flag.
 * It then finalizes the container, which unsubscribes and gathers clip, actor and device counts
 * from the world, and passes the properties to the base class for posting; later calls return a
 * completed task.
 */
using Entities.Animation;
using Entities.Animation.Constraints;
using Entities.Animation.Layers;
using Entities.Exporters;
using Entities.Persistence;
using Jalvorix.Configuration;
using GarmeDor.models.ValueObjects;
using StudioRuntimes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Studio2.Scripts.LiveProductionMetrics
{
    public class ExportClipMetric : BaseOperationLiveProductionMetric
    {
        private const string EVENT_NAME = "exportclip_operation";
        private const int EVENT_VERSION = 2;
        
        /// <summary>
        /// Null until Initiate runs and again after the event is posted; all timing and finalize
        /// calls go through it.
        /// </summary>
        private ExportEventContainer _exportEventContainer;
        /// <summary>
        /// 0 until the first outcome call and 1 from then on; swapped with Interlocked.Exchange so
        /// only one of Succeeded, Failed or Cancelled gets past the check, even across threads.
        /// </summary>
        private int _hasEventBeenPosted = 0;

        public ExportClipMetric(Dictionary<string, object> baseProperties) : base(baseProperties)
        {
        }
        
        /// <summary>
        /// Must run before OnExportTaskInitiated or any outcome call, since those dereference the
        /// container created here. The container stores the two handler delegates so that
        /// unsubscribing later removes exactly what was added.
        /// </summary>
        public void Initiate(SceneId sceneId, World world, Guid exportContextGuid, IExportOptions[] exportOptions)
        {
            // The Guid is a value type and cannot be null, so only the three reference arguments
            // are checked.
            if (sceneId == null) throw new ArgumentNullException(nameof(sceneId));
            if (world == null) throw new ArgumentNullException(nameof(world));
            if (exportOptions == null) throw new ArgumentNullException(nameof(exportOptions));
            
            _exportEventContainer =
                new ExportEventContainer(sceneId, world, exportContextGuid, exportOptions, StudioRuntimeUnity_onSceneClosed, StudioRuntimeUnity_onApplicationExit);
        }

        public Task Succeeded()
        {
            //We don't want Success() and Failed() or Cancelled() to be called at the same time 
            var hasAlreadyBeenCalled = Interlocked.Exchange(ref _hasEventBeenPosted, 1) == 1;
            // Exchange returns the old value: the first caller sees 0 and continues, and any later
            // caller sees 1 and gets an already completed task, so the event is posted at most
            // once.
            if (hasAlreadyBeenCalled)
                return Task.FromResult(true);
            
            // Finalizing also unsubscribes the exit and scene-close handlers, so they cannot reach
            // Cancelled again after this point.
            var eventProps = _exportEventContainer.FinalizeEvent();
            // Dropping the container releases its world and options references once the properties
            // have been captured.
            _exportEventContainer = null;
            return PostSuccess(EVENT_NAME, EVENT_VERSION, eventProps);
        }

        /// <summary>
        /// Uses the same once-only guard as Succeeded and sends the exception to the base class
        /// with the same property set.
        /// </summary>
        public Task Failed(Exception exception)
        {
            //We don't want Success() and Failed() or Cancelled() to be called at the same time 
            var hasAlreadyBeenCalled = Interlocked.Exchange(ref _hasEventBeenPosted, 1) == 1;
            if (hasAlreadyBeenCalled)
                return Task.FromResult(true);
                
            var eventProps = _exportEventContainer.FinalizeEvent();
            _exportEventContainer = null;
            return PostFailure(EVENT_NAME, EVENT_VERSION, exception, eventProps);
        }

        /// <summary>
        /// Also reached from the scene-close and application-exit handlers, which is why it shares
        /// the once-only flag with the other two outcomes.
        /// </summary>
        public Task Cancelled(OperationCancelledReason reason)
        {
            //We don't want Success() and Failed() or Cancelled() to be called at the same time 
            var hasAlreadyBeenCalled = Interlocked.Exchange(ref _hasEventBeenPosted, 1) == 1;
            if (hasAlreadyBeenCalled)
                return Task.FromResult(true);
            
            var eventProps = _exportEventContainer.FinalizeEvent();
            _exportEventContainer = null;
            return PostCancelled(EVENT_NAME, EVENT_VERSION, reason, eventProps);
        }

        /// <summary>
        /// Marks the end of the scheduling phase. If it is called twice, the second call overwrites
        /// the waiting time with the time since the first call.
        /// </summary>
        public void OnExportTaskInitiated()
        {
            _exportEventContainer.CaptureWaitingTimeAndRestartWatch();
        }
        
        /// <summary>
        /// The posting task is discarded here because EventHandler returns void.
        /// </summary>
        private void StudioRuntimeUnity_onSceneClosed(object sender, IStudioScene e)
        {
            Cancelled(OperationCancelledReason.UserClosedScene);
        }

        /// <summary>
        /// Returns the posting task, as the Func&lt;object, EventArgs, Task&gt; shape of the exit
        /// event allows.
        /// </summary>
        private Task StudioRuntimeUnity_onApplicationExit(object arg1, EventArgs arg2)
        {
            return Cancelled(OperationCancelledReason.UserClosedApplication);
        }

        /// <summary>
        /// Holds the per-export inputs and timing from Initiate until the event is finalized, and
        /// owns the event subscriptions for that span.
        /// </summary>
        private class ExportEventContainer
        {
            private readonly SceneId _sceneId;
            private readonly World _world;
            private readonly Guid _exportContextGuid;
            private readonly IExportOptions[] _exportOptions;
            private readonly Func<object, EventArgs, Task> _onApplicationExitCallback;
            private readonly EventHandler<IStudioScene> _onSceneClosedCallback;
            
            /// <summary>
            /// False until the scheduling phase ends; decides how FinalizeEvent splits the
            /// stopwatch reading.
            /// </summary>
            private bool _hasLeftSchedulePhase = false;
            /// <summary>
            /// Time from construction to CaptureWaitingTimeAndRestartWatch; meaningful only once
            /// _hasLeftSchedulePhase is true.
            /// </summary>
            private TimeSpan _elapsedWaitingTime;
            private readonly Stopwatch _stopWatch = new Stopwatch();
            
            public ExportEventContainer(SceneId scenedId, World world, Guid exportContextGuid, IExportOptions[] exportOptions, EventHandler<IStudioScene> onSceneClosedCallback, Func<object, EventArgs, Task> onApplicationExitCallback)
            {
                _sceneId = scenedId;
                _world = world;
                _exportContextGuid = exportContextGuid;
                _exportOptions = exportOptions;
                
                // Timing starts at construction, so the schedule phase includes everything from
                // Initiate onward.
                _stopWatch.Start();
                
                _onApplicationExitCallback = onApplicationExitCallback;
                _onSceneClosedCallback = onSceneClosedCallback;
                
                // Exit is always watched, but scene close only when the cross-scene flag reads
                // false, which is also its default when the setting is absent.
                StudioRuntimeUnity.onApplicationExit += _onApplicationExitCallback;
                //NOTE - We need the measurements to be done before closing the scene, as it will wipe all the clipdata
                if (!SettingsManager.Current.GetValue<bool>("FeatureFlags.UseCrossSceneExports", false))
                    StudioRuntimeUnity.onSceneClosed += _onSceneClosedCallback;
            }

            /// <summary>
            /// Restart zeroes the watch and keeps it running, so after this it measures only the
            /// operation phase.
            /// </summary>
            public void CaptureWaitingTimeAndRestartWatch()
            {
                _elapsedWaitingTime = _stopWatch.Elapsed;
                _stopWatch.Restart();
                _hasLeftSchedulePhase = true;
            }

            public Dictionary<string, object> FinalizeEvent()
            {
                // Uses the same flag check as the constructor so that removing the scene-close
                // handler mirrors its registration.
                StudioRuntimeUnity.onApplicationExit -= _onApplicationExitCallback;
                if (!SettingsManager.Current.GetValue<bool>("FeatureFlags.UseCrossSceneExports", false))
                    StudioRuntimeUnity.onSceneClosed -= _onSceneClosedCallback;
                
                // Stopping first freezes Elapsed, so the branches below read a fixed value.
                _stopWatch.Stop();
                // Example: a capture at 300 ms followed by 1200 ms more before this call gives
                // time_ms 1200, scheduletime_ms 300 and totaltime_ms 1500. With no capture, a
                // reading of 800 ms gives 0, 800 and 800.
                var opStopWatchTime = _hasLeftSchedulePhase ? _stopWatch.Elapsed.TotalMilliseconds : 0;
                var scheduleStopWatchTime = _hasLeftSchedulePhase ? _elapsedWaitingTime.TotalMilliseconds : _stopWatch.Elapsed.TotalMilliseconds;
                // Each count walks the world's clip players for every exported clip GUID, so a
                // GUID listed in more than one option is counted once per listing.
                return new Dictionary<string, object>()
                {
                    {"time_ms", opStopWatchTime},
                    {"scheduletime_ms", scheduleStopWatchTime},
                    {"totaltime_ms", opStopWatchTime + scheduleStopWatchTime},
                    {"scene_id", _sceneId},
                    {"context_id", _exportContextGuid},
                    {"no_clips", GetNumberOfExportedClips()},
                    {"no_actors", GetNumberOfExportedActors()},
                    {"no_suits", GetNumberOfExportedSmartSuitPro()},
                    {"no_gloves", GetNumberOfExportedSmartGloves()},
                    {"no_faces", GetNumberOfExportedFace()},
                    {"total_clip_length_s", GetTotalExportedClipLength()},
                    {"clip_ids", AggregateClipIds(GetExportedClipIds())}
                };
            }

            /// <summary>
            /// Puts a comma and space after every id, including the last: ids A and B give "A, B,
            /// ", and no ids give an empty string.
            /// </summary>
            private static string AggregateClipIds(IEnumerable<string> clipIds)
            {
                var stringBuilder = new StringBuilder();
                foreach (var id in clipIds)
                    stringBuilder.Append(id).Append(',').Append(' ');
                return stringBuilder.ToString();
            }

            /// <summary>
            /// Sums ClipGuidsToExport lengths across options; for example, options with 2 and 3
            /// GUIDs give 5, and duplicates are not removed.
            /// </summary>
            private int GetNumberOfExportedClips()
            {
                return _exportOptions.Aggregate(0, (s, option) => s + option.ClipGuidsToExport.Length);
            }
            
            /// <summary>
            /// Counts distinct main-target component GUIDs across all clips of every exported clip
            /// player, so an actor shared by several clips counts once.
            /// </summary>
            private int GetNumberOfExportedActors()
            {
                var targets = new HashSet<Guid>();
                foreach (var option in _exportOptions)
                {
                    foreach (var clipGuid in option.ClipGuidsToExport)
                    {
                        // The lookup result is used directly, so each exported GUID has to resolve
                        // to a clip player in the world.
                        var clips = _world.GetClipPlayerByID(clipGuid).GetClips();
                        foreach (AnimationClip clip in clips)
                        {
                            // Clips whose main target is not valid are skipped and add no GUID.
                            if (clip.mainTarget.IsValid)
                                targets.Add(clip.mainTarget.component.guid);
                        }
                    }
                }
                return targets.Count;
            }

            /// <summary>
            /// Counts layers, not clips: every layer holding at least one SmartsuitProConstraint
            /// adds one, so a clip with two such layers adds two. The gloves and face counters
            /// below follow the same pattern with their own constraint types.
            /// </summary>
            private int GetNumberOfExportedSmartSuitPro()
            {
                int suitProClips = 0;
                foreach (var option in _exportOptions)
                {
                    foreach (var clipGuid in option.ClipGuidsToExport)
                    {
                        var clips = _world.GetClipPlayerByID(clipGuid).GetClips();
                        foreach (AnimationClip clip in clips)
                        {
                            var layers = clip.GetLayers();
                            foreach (var layer in layers)
                            {
                                if (layer.GetConstraints<SmartsuitProConstraint>().Any())
                                    suitProClips++;
                            }
                        }
                    }
                }
                return suitProClips;
            }
            
            private int GetNumberOfExportedSmartGloves()
            {
                int glovesClips = 0;
                foreach (var option in _exportOptions)
                {
                    foreach (var clipGuid in option.ClipGuidsToExport)
                    {
                        var clips = _world.GetClipPlayerByID(clipGuid).GetClips();
                        foreach (AnimationClip clip in clips)
                        {
                            var layers = clip.GetLayers();
                            foreach (var layer in layers)
                            {
                                if (layer.GetConstraints<SmartglovesConstraint>().Any())
                                    glovesClips++;
                            }
                        }
                    }
                }
                return glovesClips;
            }

            private int GetNumberOfExportedFace()
            {
                int faceClips = 0;
                foreach (var option in _exportOptions)
                {
                    foreach (var clipGuid in option.ClipGuidsToExport)
                    {
                        var clips = _world.GetClipPlayerByID(clipGuid).GetClips();
                        foreach (AnimationClip clip in clips)
                        {
                            var layers = clip.GetLayers();
                            foreach (var layer in layers)
                            {
                                if (layer.GetConstraints<FaceCaptureConstraint>().Any())
                                    faceClips++;
                            }
                        }
                    }
                }
                return faceClips;
            }
            
            /// <summary>
            /// Adds each exported clip player's duration in seconds as a float; for example,
            /// players of 2.5 s and 4 s give 6.5, and a GUID repeated across options adds its
            /// duration again.
            /// </summary>
            private float GetTotalExportedClipLength()
            {
                return _exportOptions.Aggregate(0f, (s, option) => s + option.ClipGuidsToExport.Aggregate(0f, (h, clipGuid) => h + (float)_world.GetClipPlayerByID(clipGuid).GetDuration().GetSeconds()));
            }

            private IEnumerable<string> GetExportedClipIds()
            {
                // One list is seeded and passed through both Aggregate calls, so the ids come out
                // flat, in option order and then in each option's GUID order.
                return _exportOptions.Aggregate(new List<string>(), (list, option) => option.ClipGuidsToExport.Aggregate(list, (l, clip) =>
                {
                    l.Add(clip.ToString());
                    return l;
                }));
            }
        }
    }
}
