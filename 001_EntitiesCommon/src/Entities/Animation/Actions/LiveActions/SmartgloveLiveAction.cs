/*
 * Stands for one glove. IsRight, fixed at construction, picks GloveR or GloveL as the layer.
 * IsCoilProAvailable raises OnCoilProAvailableStateChanged only when its value actually changes.
 */
using DeviceLibrary;
using DeviceLibrary.Interfaces;
using System;

namespace Entities.Animation.Actions.LiveActions
{
    /// <summary>Live input of one Smartglove; records into the left or right hand layer.</summary>
    public class SmartgloveLiveAction : BaseLiveAction, ISmartgloveInputDevice
    {
        private bool _isCoilProAvailable;

        public SmartgloveLiveAction(string name, string deviceId, Entity liveInputEntity, bool isRight)
            : base(name, deviceId, liveInputEntity)
        {
            IsRight = isRight;
        }

        public bool IsRight { get; }

        public override LayerRole layerRole => IsRight ? LayerRole.GloveR : LayerRole.GloveL;

        protected override InputDevices family => InputDevices.Smartgloves;

        public event EventHandler<SmartglovesCoilProAvailableEventArg> OnCoilProAvailableStateChanged;

        public bool IsCoilProAvailable
        {
            get => _isCoilProAvailable;
            set
            {
                // Setting the value it already has raises nothing, so listeners see only
                // true-to-false and false-to-true changes.
                if (_isCoilProAvailable == value)
                    return;

                _isCoilProAvailable = value;
                OnCoilProAvailableStateChanged?.Invoke(this, new SmartglovesCoilProAvailableEventArg(value));
            }
        }
    }
}
