/*
 * Times a finish-recording operation and posts one success, failure or cancellation event for it.
 * Initiate creates a container that starts a stopwatch and subscribes to application exit and
 * scene close, both of which route into Cancelled. On success, the recorded clip player is
 * inspected for actor and device counts, its duration and its id. Failure and cancellation post
 * only elapsed time and scene. A null container marks the event as already posted, so later
 * outcome calls do nothing.
 */
using Entities.Animation;
using Entities.Animation.Constraints;
using Entities.Animation.Layers;
using Entities.Animation.ClipPlayer;
using GarmeDor.models.ValueObjects;
using StudioRuntimes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Studio2.Scripts.LiveProductionMetrics
{
    public class FinishRecordingMetric : BaseOperationLiveProductionMetric
    {
        private const string EVENT_NAME = "finishrecording_operation";
        private const int EVENT_VERSION = 1;
        
        /// <summary>
        /// Null before Initiate and after the first outcome is posted; the outcome methods check it
        /// so that they post at most once.
        /// </summary>
        FinishRecordingContainer finishRecordingContainer;

        public FinishRecordingMetric(Dictionary<string, object> baseProperties) : base(baseProperties)
        {
        }

        /// <summary>
        /// Each call builds a fresh container, which starts its own timing and event subscriptions.
        /// </summary>
        public void Initiate(SceneId sceneId)
        {
            finishRecordingContainer = new FinishRecordingContainer(sceneId, StudioRuntimeUnity_onSceneClosed, StudioRuntimeUnity_onApplicationExit);
        }

        /// <summary>
        /// recordedClip is dereferenced by every counter and for its duration and guid, so it must
        /// be non-null.
        /// </summary>
        public Task Succeeded(IClipPlayer recordedClip)
        {
            if (finishRecordingContainer == null) return Task.CompletedTask; // already posted
            // Finalizing unsubscribes the exit and scene-close handlers before the container is
            // dropped, so neither handler can post a second time.
            var eventProps = finishRecordingContainer.FinalizeEvent(recordedClip);
            finishRecordingContainer = null;
            return PostSuccess(EVENT_NAME, EVENT_VERSION, eventProps);
        }

        public Task Failed(Exception exception)
        {
            if (finishRecordingContainer == null) return Task.CompletedTask; // already posted
            var eventProps = finishRecordingContainer.FinalizeEvent();
            finishRecordingContainer = null;
            return PostFailure(EVENT_NAME, EVENT_VERSION, exception, eventProps);
        }

        /// <summary>
        /// Shared entry point for explicit cancellation and for the two lifecycle handlers below.
        /// </summary>
        public Task Cancelled(OperationCancelledReason reason)
        {
            if (finishRecordingContainer == null) return Task.CompletedTask; // already posted
            var eventProps = finishRecordingContainer.FinalizeEvent();
            finishRecordingContainer = null;
            return PostCancelled(EVENT_NAME, EVENT_VERSION, reason, eventProps);
        }
        
        /// <summary>
        /// EventHandler returns void, so the posting task is discarded here.
        /// </summary>
        private void StudioRuntimeUnity_onSceneClosed(object sender, IStudioScene e)
        {
            Cancelled(OperationCancelledReason.UserClosedScene);
        }

        private Task StudioRuntimeUnity_onApplicationExit(object arg1, EventArgs arg2)
        {
            return Cancelled(OperationCancelledReason.UserClosedApplication);
        }
        
        /// <summary>
        /// Owns the stopwatch and the two event subscriptions from Initiate until one of the
        /// FinalizeEvent overloads runs.
        /// </summary>
        private class FinishRecordingContainer
        {
            private readonly SceneId _sceneId;
            private readonly EventHandler<IStudioScene> _onSceneClosedCallback;
            private readonly Func<object, EventArgs, Task> _onApplicationExitCallback;
            private readonly Stopwatch _stopWatch = new Stopwatch();

            public FinishRecordingContainer(SceneId sceneId, EventHandler<IStudioScene> onSceneClosedCallback, Func<object, EventArgs, Task> onApplicationExitCallback)
            {
                _sceneId = sceneId;
                _onSceneClosedCallback = onSceneClosedCallback;
                _onApplicationExitCallback = onApplicationExitCallback;
                // Timing covers the span from Initiate to the moment FinalizeEvent stops the
                // watch.
                _stopWatch.Start();
                
                //Bind to events
                StudioRuntimeUnity.onApplicationExit += _onApplicationExitCallback;
                StudioRuntimeUnity.onSceneClosed += _onSceneClosedCallback;
            }
            
            public Dictionary<string, object> FinalizeEvent(IClipPlayer recordedClip)
            {
                // The watch stops before the counts are gathered, so time_ms excludes that work.
                _stopWatch.Stop();
                
                //Unbind from events
                StudioRuntimeUnity.onApplicationExit -= _onApplicationExitCallback;
                StudioRuntimeUnity.onSceneClosed -= _onSceneClosedCallback;
                
                var numberOfActors = GetNumberOfActors(recordedClip);
                var numberOfSuitProClips = GetNumberOfSmartSuitPro(recordedClip);
                var numberOfGlovesClips = GetNumberOfSmartGloves(recordedClip);
                var numberOfFaceClips = GetNumberOfFace(recordedClip);
                
                // total_clip_length holds GetDuration's result as returned, with no conversion to
                // seconds.
                return new Dictionary<string, object>()
                {
                    {"time_ms", _stopWatch.Elapsed.TotalMilliseconds},
                    {"no_actors", numberOfActors},
                    {"no_suits", numberOfSuitProClips},
                    {"no_gloves", numberOfGlovesClips},
                    {"no_faces", numberOfFaceClips},
                    {"total_clip_length", recordedClip.GetDuration()},
                    {"clip_id", recordedClip.guid.ToString()},
                    {"scene_id", _sceneId}
                };
            }
            
            //When the operation failed or abandoned half way through, we still want generate LPM. We will skip recordedClip specific data 
            public Dictionary<string, object> FinalizeEvent()
            {
                _stopWatch.Stop();
                
                //Unbind from events
                StudioRuntimeUnity.onApplicationExit -= _onApplicationExitCallback;
                StudioRuntimeUnity.onSceneClosed -= _onSceneClosedCallback;
                
                return new Dictionary<string, object>()
                {
                    {"time_ms", _stopWatch.Elapsed.TotalMilliseconds},
                    {"scene_id", _sceneId}
                };
            }

            /// <summary>
            /// Reads every clip's main target into a set, so two clips on the same actor count as
            /// one.
            /// </summary>
            private int GetNumberOfActors(IClipPlayer clipPlayer)
            {
                var targets = new HashSet<Guid>();;
                foreach (var clip in clipPlayer.GetClips())
                {
                   targets.Add(clip.mainTarget.component.guid);
                }
                return targets.Count;
            }
            
            /// <summary>
            /// Counts layers with at least one FaceCaptureConstraint, so a clip with two such
            /// layers adds two; the gloves and suit counters below use the same loop.
            /// </summary>
            private int GetNumberOfFace(IClipPlayer clipPlayer)
            {
                int faceClips = 0;;
                foreach (var clip in clipPlayer.GetClips())
                {
                    var layers = clip.GetLayers();
                    foreach (var layer in layers)
                    {
                        if (layer.GetConstraints<FaceCaptureConstraint>().Length > 0)
                            faceClips++;
                    }
                }
                return faceClips;
            }
            
            private int GetNumberOfSmartGloves(IClipPlayer clipPlayer)
            {
                int glovesClips = 0;;
                foreach (var clip in clipPlayer.GetClips())
                {
                    var layers = clip.GetLayers();
                    foreach (var layer in layers)
                    {
                        if (layer.GetConstraints<SmartglovesConstraint>().Length > 0)
                            glovesClips++;
                    }
                }
                return glovesClips;
            }
            
            private int GetNumberOfSmartSuitPro(IClipPlayer clipPlayer)
            {
                int suitProClips = 0;;
                foreach (var clip in clipPlayer.GetClips())
                {
                    var layers = clip.GetLayers();
                    foreach (var layer in layers)
                    {
                        if (layer.GetConstraints<SmartsuitProConstraint>().Length > 0)
                            suitProClips++;
                    }
                }
                return suitProClips;
            }
        }
    }
}
