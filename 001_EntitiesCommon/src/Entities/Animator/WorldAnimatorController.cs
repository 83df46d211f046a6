/*
 * Drives one world's active clip in time and records live-device frames into new clips. Tick
 * advances playback and is fed by an optional clock. Every time move goes through SetTime, which
 * samples the clip and raises onTimeUpdated; moves made by the user also raise onTimeChange.
 * Record gives each paired live action a fresh layer and subscribes to its frames, which the frame
 * handler keys as curves under _recordLock. StopRecording unsubscribes, takes a snapshot of the
 * layers and passes it to BuildClip. While recording, Tick, Play and GoTo do nothing, and
 * currentTime holds the elapsed recording time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EntityTypes;
using EntityTypes.LiveInputFrames;
using Entities.Animation;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation.AnimXCurves;
using Entities.Animation.ClipPlayer;
using Entities.Animation.Constraints;
using Entities.Animation.Layers;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.Devices;
using Entities.Helper;
using Entities.Helper.Clock;
using Entities.Persistence;

namespace Entities.Animator
{
    /// <summary>
    /// Plays the world's active clip (play, pause, go to, frame steps, speed) and records the live actions'
    /// incoming frames into new clips.
    /// </summary>
    public class WorldAnimatorController
    {
        /// <summary>
        /// The only speeds the setter keeps; any other value snaps to the nearest of these.
        /// </summary>
        public static readonly float[] s_allowedSpeedMultipliers = { 0.125f, 0.25f, 0.5f, 1f, 2f, 4f, 8f };

        private readonly World _world;
        private readonly object _recordLock = new object();
        /// <summary>
        /// Maps each live action to the layer its frames go into. It is read and written under
        /// _recordLock by both the frame handler and the record calls.
        /// </summary>
        private readonly Dictionary<BaseLiveAction, BaseLayer> _recordedLayers = new Dictionary<BaseLiveAction, BaseLayer>();

        private IClock _clock;
        private float _playbackSpeedMultiplier = 1f;
        /// <summary>
        /// The device timestamp that maps to elapsed zero. It stays null until the first frame sets
        /// it when recording started with time zero.
        /// </summary>
        private TimeLong? _recordStart;
        /// <summary>
        /// The largest elapsed time keyed so far; it becomes the clip length unless a stop time
        /// cuts it shorter.
        /// </summary>
        private TimeLong _lastRecordedTime;
        private RecordingContext _recordingContext;
        /// <summary>
        /// Grows only when a clip is built without a custom name, giving Take 001, Take 002 and so
        /// on.
        /// </summary>
        private int _takeCount;

        public WorldAnimatorController(World world)
        {
            _world = world;
            // A new active clip moves the head to the start of its play range without playing;
            // GoTo ignores this while recording.
            _world.onSetActiveClip += (_, args) => GoTo(args.clips.GetPlayRange().start, false);
        }

        public double frameRate { get; set; } = TimeLong.DefaultFrameRate;

        public bool isPlaying { get; private set; }

        public bool isRecording { get; private set; }

        /// <summary>The playback time in the active clip, or the elapsed time while recording.</summary>
        public TimeLong currentTime { get; private set; }

        public TimeLong minTime => _world.activeClip?.GetPlayRange().start ?? TimeLong.zero;

        public TimeLong maxTime => _world.activeClip?.GetPlayRange().end ?? TimeLong.zero;

        public float normalizedTime
        {
            get
            {
                var length = (maxTime - minTime).ticks;
                // Ticks are divided as double: for min 0 s, max 10 s and current 2.5 s the result
                // is 0.25. A zero or negative length gives 0 instead of dividing by it.
                return length <= 0 ? 0f : (float)((currentTime - minTime).ticks / (double)length);
            }
        }

        public float PlaybackSpeedMultiplier
        {
            get => _playbackSpeedMultiplier;
            set
            {
                // OrderBy is stable, so a value halfway between two entries takes the earlier one.
                // For example, 3 is 1 away from both 2 and 4 and becomes 2; 0 or any negative
                // value becomes 0.125. Nothing is raised if the snapped value equals the current
                // speed.
                var allowed = s_allowedSpeedMultipliers.OrderBy(m => Math.Abs(m - value)).First();
                if (allowed == _playbackSpeedMultiplier)
                    return;

                _playbackSpeedMultiplier = allowed;
                onPlaybackSpeedMultiplierChanged?.Invoke(this, allowed);
            }
        }

        /// <summary>Raised on every time step of playback or recording, with the time and the play state.</summary>
        public event EventHandler<TimeUpdateEventArgs> onTimeUpdated;

        /// <summary>Raised when the user moves the time (go to, frame steps) or the play state changes.</summary>
        public event EventHandler onTimeChange;

        public event EventHandler<float> onPlaybackSpeedMultiplierChanged;

        /// <summary>Raised with each clip made by a recording, together with what the user asked of it.</summary>
        public event EventHandler<(IClipPlayer clip, RecordingContext context)> onClipRecorded;

        public void SetClock(IClock clock)
        {
            // The previous clock is unhooked first so a tick is never handled twice; passing null
            // only detaches.
            if (_clock != null)
                _clock.onTick -= Clock_onTick;

            _clock = clock;
            if (_clock != null)
                _clock.onTick += Clock_onTick;
        }

        private void Clock_onTick(object sender, TimeLong elapsed) => Tick(elapsed);

        /// <summary>Advances playback by real elapsed time times the speed multiplier; at the end it wraps to the start.</summary>
        public void Tick(TimeLong elapsed)
        {
            if (!isPlaying || isRecording || _world.activeClip == null)
                return;

            // Clock time is scaled by the speed, so at 2x a 0.5 s tick moves the head 1 s.
            var next = currentTime + elapsed * _playbackSpeedMultiplier;
            var length = maxTime - minTime;
            // Wraps by the remainder, keeping the overshoot: with min 1 s, max 5 s and next 6 s,
            // (6 − 1) mod 4 = 1, so playback resumes at 2 s. A zero-length range goes to minTime,
            // and exactly maxTime is played without wrapping.
            if (next > maxTime)
                next = length.ticks > 0 ? minTime + new TimeLong((next - minTime).ticks % length.ticks) : minTime;

            SetTime(next);
        }

        public void Play()
        {
            if (isPlaying || isRecording || _world.activeClip == null)
                return;

            isPlaying = true;
            // onTimeChange reports the state change; onTimeUpdated then carries the current time
            // with isPlaying already true.
            onTimeChange?.Invoke(this, EventArgs.Empty);
            onTimeUpdated?.Invoke(this, new TimeUpdateEventArgs(currentTime, true));
        }

        public void Pause()
        {
            if (!isPlaying)
                return;

            isPlaying = false;
            onTimeChange?.Invoke(this, EventArgs.Empty);
            onTimeUpdated?.Invoke(this, new TimeUpdateEventArgs(currentTime, false));
        }

        /// <summary>Moves the playback head, clamped to the play range; optionally starts playing from there.</summary>
        public void GoTo(TimeLong time, bool play = false)
        {
            // During recording, currentTime is elapsed recording time, so seeking is refused until
            // recording stops.
            if (isRecording)
                return;

            // Clamped into the play range, so a frame step past either end stays on that end.
            SetTime(TimeLong.Min(TimeLong.Max(time, minTime), maxTime));
            // Raised after SetTime, so listeners already see the new time and the sampled clip.
            onTimeChange?.Invoke(this, EventArgs.Empty);
            if (play)
                Play();
        }

        public void GoToFirstFrame() => GoTo(minTime, false);

        public void GoToLastFrame() => GoTo(maxTime, false);

        public void GoToNextFrame() => GoTo(SnapToFrame(currentTime, 1), false);

        public void GoToPreviousFrame() => GoTo(SnapToFrame(currentTime, -1), false);

        private TimeLong SnapToFrame(TimeLong time, int step)
        {
            // Rounds to the nearest whole frame before stepping, so an off-frame head lands on a
            // frame. At 30 fps, 0.51 s after minTime is 15.3 frames, which rounds to 15, and the
            // next frame is 16.
            var frame = (int)Math.Round((time - minTime).GetSeconds() * frameRate) + step;
            return minTime + new TimeLong(frame, frameRate);
        }

        private void SetTime(TimeLong time)
        {
            // Raises no onTimeChange, so the time steps of ticks reach only onTimeUpdated
            // listeners.
            currentTime = time;
            _world.activeClip?.Sample(time);
            onTimeUpdated?.Invoke(this, new TimeUpdateEventArgs(time, isPlaying));
        }

        /// <summary>
        /// Starts recording the live actions paired to an actor (devices connected but not paired are left out).
        /// <paramref name="time"/> is the device timestamp to start at; zero starts at the next incoming frame.
        /// </summary>
        public Task<bool> Record(TimeLong time, string clipName, RecordingContext context)
        {
            lock (_recordLock)
            {
                if (isRecording)
                    return Task.FromResult(false);

                // Only actions with a layer role and a paired actor are recorded; if there are
                // none, nothing starts and the task gives false.
                var actions = _world.animation.sceneLiveActions.Where(a => a.layerRole != LayerRole.None && a.pairedTarget != null).ToList();
                if (actions.Count == 0)
                    return Task.FromResult(false);

                Pause();
                _recordedLayers.Clear();
                foreach (var action in actions)
                {
                    var layer = new TimeActionInstanceLayer { role = action.layerRole, liveInput = new ComponentReference(action.GetLiveInputComponent<BaseLiveInputComponent>()) };
                    // The default constraints for the role are added here; BuildClip later looks
                    // among them for a face-capture constraint.
                    layer.action.constraints.AddRange(BaseConstraint.CreateDefaults(action.layerRole));
                    _recordedLayers[action] = layer;
                    action.onFrameReceived += LiveAction_onFrameReceived;
                }

                // Zero means no fixed start, so the first frame's own timestamp becomes the start.
                _recordStart = time == TimeLong.zero ? (TimeLong?)null : time;
                _lastRecordedTime = TimeLong.zero;
                _recordingContext = context ?? new RecordingContext();
                // Fills the clip name only when the context has none; a context passed in is
                // changed in place.
                _recordingContext.CustomClipName ??= clipName;
                isRecording = true;
                currentTime = TimeLong.zero;
            }

            // Raised outside the lock, with each paired actor listed once even when several of its
            // devices record.
            _world.RaiseRecordingStarted(_recordedLayers.Keys.Select(a => a.pairedTarget).Distinct().ToList());
            return Task.FromResult(true);
        }

        private void LiveAction_onFrameReceived(object sender, LiveInputFrame frame)
        {
            TimeLong elapsed;
            lock (_recordLock)
            {
                // Drops frames that arrive after the stop and frames from an action that is not in
                // this take.
                if (!isRecording || !_recordedLayers.TryGetValue((BaseLiveAction)sender, out var layer))
                    return;

                _recordStart ??= frame.time;
                // Frames stamped before a requested start are skipped rather than keyed at
                // negative times.
                if (frame.time < _recordStart.Value)
                    return;

                // Keys are relative to the start: with a start of 10.0 s device time, a frame
                // stamped 10.4 s is keyed at 0.4 s.
                elapsed = frame.time - _recordStart.Value;
                var curves = layer.action.baseFCurves;
                foreach (var bone in frame.bones)
                {
                    // Position is keyed only when the bone carries one; rotation is keyed for
                    // every bone of every frame.
                    if (bone.Value.position is System.Numerics.Vector3 position)
                        curves.GetOrAddCurve<Vector3Curve>(AnimationClip.GetCurvePath(bone.Key, AnimationClip.PositionProperty)).AddKey(elapsed, position);
                    curves.GetOrAddCurve<QuaternionCurve>(AnimationClip.GetCurvePath(bone.Key, AnimationClip.RotationProperty)).AddKey(elapsed, bone.Value.rotation);
                }

                foreach (var shape in frame.blendshapes)
                    curves.GetOrAddCurve<FloatCurve>(AnimationClip.GetCurvePath(shape.Key, "weight")).AddKey(elapsed, shape.Value);

                // Max keeps the length and currentTime from moving back when frames arrive out of
                // order.
                _lastRecordedTime = TimeLong.Max(_lastRecordedTime, elapsed);
                currentTime = _lastRecordedTime;
            }

            onTimeUpdated?.Invoke(this, new TimeUpdateEventArgs(elapsed, false));
        }

        /// <summary>
        /// Stops recording and turns the recorded frames into a clip per recorded actor (a clip group when several),
        /// added to the world. Frames after <paramref name="stopTime"/> (a device timestamp; zero = now) are left out.
        /// With <paramref name="discard"/> nothing is kept and null is returned; a take in which no frame arrived fails.
        /// </summary>
        public Task<IClipPlayer> StopRecording(TimeLong stopTime, IProgress<float> progress, bool discard, bool setActiveClip)
        {
            Dictionary<BaseLiveAction, BaseLayer> recorded;
            RecordingContext context;
            TimeLong length;
            lock (_recordLock)
            {
                if (!isRecording)
                    return Task.FromResult<IClipPlayer>(null);

                foreach (var action in _recordedLayers.Keys)
                    action.onFrameReceived -= LiveAction_onFrameReceived;

                isRecording = false;
                // A copy is passed on so the shared dictionary can be cleared for the next take
                // while the clip is built outside the lock.
                recorded = new Dictionary<BaseLiveAction, BaseLayer>(_recordedLayers);
                _recordedLayers.Clear();
                context = _recordingContext;
                // A stop time can cut the length short of the last frame: a start of 10 s, a stop
                // of 14 s and a last elapsed time of 5 s give 4 s. Without a stop time, or if no
                // frame set the start, the length is the last elapsed time, which is zero when no
                // frame arrived.
                length = stopTime != TimeLong.zero && _recordStart.HasValue
                    ? TimeLong.Min(stopTime - _recordStart.Value, _lastRecordedTime)
                    : _lastRecordedTime;
            }

            IClipPlayer result = null;
            // A clip is built only when at least one layer received curves.
            if (!discard && recorded.Values.Any(l => l.action.baseFCurves.Count > 0))
                result = BuildClip(recorded, context, length, progress);

            _world.RaiseRecordingStopped(result);
            progress?.Report(1f);
            // If the take was not discarded and nothing was built, no frame arrived; the task
            // faults instead of returning null.
            if (!discard && result == null)
                return Task.FromException<IClipPlayer>(new InvalidOperationException("Nothing was recorded: no frames arrived from the paired devices."));

            if (result != null)
            {
                // The clip is added to the scene before onClipRecorded fires. Making it active
                // then moves the head to its start through the constructor's handler.
                _world.animation.sceneAnimationClips.Add(result);
                onClipRecorded?.Invoke(this, (result, context));
                if (setActiveClip)
                    _world.SetActiveClip(result);
            }

            return Task.FromResult(result);
        }

        private IClipPlayer BuildClip(Dictionary<BaseLiveAction, BaseLayer> recorded, RecordingContext context, TimeLong length, IProgress<float> progress)
        {
            var name = string.IsNullOrWhiteSpace(context.CustomClipName) ? $"Take {++_takeCount:000}" : context.CustomClipName;
            var range = new TimeRangeLong(TimeLong.zero, length);
            var byTarget = recorded.GroupBy(r => r.Key.pairedTarget).ToList();
            var clips = new List<AnimationClip>();
            var done = 0;

            foreach (var group in byTarget)
            {
                var target = group.Key;
                // Every clip spans zero to the recorded length; with several actors, each clip
                // name gets the actor's name appended.
                var clip = new ActorClip(byTarget.Count == 1 ? name : $"{name} {target.name}") { playRange = range };
                clip.mainTarget = new ComponentReference((EntityComponent)target.GetComponent<AnimatableComponent>() ?? target.transform);

                // Layers without curves are left out, but the actor's clip is still made and added
                // even when all of its layers are empty.
                foreach (var pair in group.Where(p => p.Value.action.baseFCurves.Count > 0))
                {
                    // The range and the untrimmed range are the same, so the layer starts
                    // untrimmed. The cast holds because Record creates only
                    // TimeActionInstanceLayer layers.
                    pair.Value.range = range;
                    ((TimeActionInstanceLayer)pair.Value).untrimmedRange = range;
                    pair.Value.target = new ComponentReference(target.transform);
                    if (target.GetComponent<AnimatableComponent>() is AnimatableComponent animatable)
                    {
                        pair.Value.action.AddAnimatable(animatable);
                        pair.Value.animatableTargets.Add(new AnimatableTarget(AnimationClip.TargetAnimatableKey, new ComponentReference<AnimatableComponent>(animatable)));
                    }

                    if (pair.Value.role == LayerRole.Suit)
                    {
                        foreach (var (label, foot) in new[] { ("Left Foot", BaseLayer.LeftFoot), ("Right Foot", BaseLayer.RightFoot) })
                            pair.Value.curveShortcuts.Add(new CurveReference(label, AnimationClip.TargetAnimatableKey, $"{foot}/{AnimationClip.PositionProperty}"));
                    }
                    // A face-capture constraint, if present, is pointed at the device that fed
                    // this layer.
                    if (pair.Value.action.GetFirstConstraintByType<FaceCaptureConstraint>() is FaceCaptureConstraint face)
                        face.faceCaptureSource = new DeviceSourceReference<FaceCaptureComponent>(pair.Key.DeviceID);
                    clip.AddLayer(pair.Value);
                }

                clips.Add(clip);
                // Progress rises by one share per actor and reaches 1 when the last clip is done.
                progress?.Report(++done / (float)byTarget.Count);
            }

            // A single actor's clip is returned as it is; several clips are wrapped in a blend
            // group under the base name.
            return clips.Count == 1 ? clips[0] : new ClipGroup(name, ClipType.Blend, clips);
        }
    }
}
