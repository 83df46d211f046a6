using System;
using System.Linq;
using DeviceLibrary;
using DeviceLibrary.Interfaces;
using EntityTypes.LiveInputFrames;
using Entities.Components.LiveInput;

namespace Entities.Animation.Actions.LiveActions
{
    /// <summary>
    /// A live input source in the world (suit, gloves, face capture, Coil Pro). Devices push their frames in with
    /// <see cref="PushFrame"/>; the frame poses the paired actor and is handed to listeners such as the recorder.
    /// </summary>
    public abstract class BaseLiveAction : IInputDevice
    {
        private bool _isLive;

        protected BaseLiveAction(string name, string deviceId, Entity liveInputEntity)
        {
            this.name = name;
            DeviceID = deviceId;
            this.liveInputEntity = liveInputEntity;
        }

        public Guid guid { get; } = Guid.NewGuid();

        public string name { get; set; }

        public string DeviceID { get; }

        /// <summary>The entity holding the live-input component of the device.</summary>
        public Entity liveInputEntity { get; }

        /// <summary>The actor this input is paired to, or null.</summary>
        public Entity pairedTarget { get; set; }

        /// <summary>The part of an actor's clip this input records into.</summary>
        public abstract LayerRole layerRole { get; }

        /// <summary>The product family of this kind of input, when the input entity does not say more.</summary>
        protected abstract InputDevices family { get; }

        /// <summary>How many of the frames the device sends arrive (the diagnostics' network health).</summary>
        public ProcessRate inputProcessRate { get; } = new ProcessRate();

        public InputDevices GetInputDevice(bool detailed = false) =>
            GetLiveInputComponent<BaseLiveInputComponent>()?.GetInputDevice(detailed) ?? family;

        public event EventHandler<bool> onDataReceiverLiveStateChanged;

        public event EventHandler<LiveInputFrame> onFrameReceived;

        public T GetLiveInputComponent<T>() where T : class => liveInputEntity?.GetComponent<T>();

        public bool IsDataReceiverLive() => _isLive;

        public void SetDataReceiverLive(bool isLive)
        {
            if (_isLive == isLive)
                return;

            _isLive = isLive;
            onDataReceiverLiveStateChanged?.Invoke(this, isLive);
        }

        public void PushFrame(LiveInputFrame frame)
        {
            SetDataReceiverLive(true);
            inputProcessRate.RegisterFrame(frame.time);

            // while a clip is open its actors show the clip, not live frames
            var target = pairedTarget ?? liveInputEntity;
            if (target != null && target.world?.activeClip == null)
            {
                foreach (var bone in frame.bones.ToList())
                {
                    var entity = string.IsNullOrEmpty(bone.Key)
                        ? target
                        : target.GetSelfAndDescendants().FirstOrDefault(e => e.name == bone.Key);
                    if (entity == null)
                        continue;

                    if (bone.Value.position is System.Numerics.Vector3 position)
                        entity.transform.localPosition = position;
                    else
                        frame.bones[bone.Key] = new BonePose(entity.transform.localPosition, bone.Value.rotation);   // recorded with the bone's offset
                    entity.transform.localRotation = bone.Value.rotation;
                }
            }

            onFrameReceived?.Invoke(this, frame);
        }
    }
}
