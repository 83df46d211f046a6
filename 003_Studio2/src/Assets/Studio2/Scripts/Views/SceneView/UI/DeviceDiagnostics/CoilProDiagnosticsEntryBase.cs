/*
 * Shows diagnostics for a Coil Pro device and its paired smartgloves, and subclasses choose which
 * gloves are listed. Initialize gathers every coil-connected smartglove in the world plus the
 * subclass's subset, and that subset feeds the instancer bound in Awake. Outside clip isolation
 * mode, values refresh every LateUpdate while any coil-connected gloves exist. In isolation mode
 * they refresh instead on animator time updates, once both hand playback entities are set.
 */
using Assets.Studio2.Scripts.Managers;
using DeviceLibrary;
using Entities;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Helper;
using Entities.Animation.Actions.LiveActions;
using Entities.Animator;
using Entities.Components.LiveInput;
using Entities.Extensions;
using Entities.Helper;
using Serilog;
using Studio2.Scripts.Managers;
using Studio2.Scripts.UI.ColorManagement;
using Studio2.Scripts.Utilities;
using System.Collections.Generic;
using UnityEngine;
using ILogger = Serilog.ILogger;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
    public abstract class CoilProDiagnosticsEntryBase : SerializedPropertyBase
    {
        protected override void Awake()
        {
            base.Awake();

            _logger = Logger.GetLogger<CoilProDiagnosticsEntryBase>().WithUnityContext(this);
            // ConnectedSmartgloves is readonly, so this binding stays valid while Initialize and
            // ResetDiagnosticData clear and refill the same list.
            _connectedSmartglovesInstancer.SetDataSource(ConnectedSmartgloves);
            StudioUIManager.uiContextManager.IsInClipIsolationMode.onValueChanged += IsInClipIsolationMode_onValueChanged;
            HideFeaturesManager.liveInputDebugInfo.isVisible.onValueChanged += LiveInputDebugInfo_onValueChanged;
        }

        public void LateUpdate()
        {
            if (RunUpdate)
            {
                UpdateUIValues();
            }
        }

        protected void OnDestroy()
        {
            StudioUIManager.uiContextManager.IsInClipIsolationMode.onValueChanged -= IsInClipIsolationMode_onValueChanged;
            HideFeaturesManager.liveInputDebugInfo.isVisible.onValueChanged -= LiveInputDebugInfo_onValueChanged;
            // Removing a handler that was never added has no effect on a C# event, so this
            // unsubscribe runs unconditionally.
            StudioRuntimeUnity.worldAnimator.Value.onTimeUpdated -= Value_onTimeUpdated;
        }

        private void IsInClipIsolationMode_onValueChanged(object sender, bool isInIsolationMode)
        {
            if (isInIsolationMode)
            {
                // Subscribing only while isolated keeps time-driven refreshes from running
                // alongside the per-frame ones.
                StudioRuntimeUnity.worldAnimator.Value.onTimeUpdated += Value_onTimeUpdated;
            }
            else
            {
                StudioRuntimeUnity.worldAnimator.Value.onTimeUpdated -= Value_onTimeUpdated;
            }

            // RunUpdate depends on the isolation flag, so it is recomputed before the immediate
            // refresh.
            SetUpdateUIOnUpdate();
            UpdateUIValues();
        }

        private void Value_onTimeUpdated(object sender, TimeUpdateEventArgs e)
        {
            // RunUpdate is false in isolation mode, so this path replaces LateUpdate there;
            // without both hand playback entities it does nothing.
            if (HasPlaybackEntities && !RunUpdate)
            {
                UpdateUIValues();
            }
        }

        private void LiveInputDebugInfo_onValueChanged(object sender, bool e)
        {
            UpdateUIValues();
        }

        public bool IsCoilLive => IsCoilProLive();
        public bool HasConnectedSmartgloves => ConnectedSmartgloves.Count > 0;
        public bool HasConnectedDevice() => _coilProComponent != null;

        /// <summary>
        /// These members always describe the Coil Pro, because _inputDevice is fixed.
        /// </summary>
        public string DeviceName => _inputDevice.GetDescription();
        public string ConnectionStatus => IsCoilLive ? "Connected" : "No Coil Pro detected";
        public Sprite DeviceIcon => _inputDevice.GetInputDeviceIcon(SpriteSizes.SMALL);
        public Color ConnectionStatusColor => StudioColorManager.GetColor(IsCoilLive ? UIColorTags.MEDIUM_CO_AXON_GREEN : UIColorTags.MEDIUM_IRON_RED);

        /// <summary>
        /// Gloves shown in this entry, filled from the subclass's GetConnectedSmartgloves.
        /// </summary>
        protected readonly EventList<SmartglovesComponent> ConnectedSmartgloves = new();
        /// <summary>
        /// Every coil-connected smartglove in the world; this list decides liveness and whether
        /// per-frame updates run.
        /// </summary>
        protected readonly List<SmartglovesComponent> AllCoilConnectedSmartgloves = new();

        [SerializeField] private CoilProDiagnosticsPairedDevicesInstancer _connectedSmartglovesInstancer;

        private readonly InputDevices _inputDevice = InputDevices.CoilPro;

        protected CoilProComponent _coilProComponent;

        protected Entity LeftHandPlaybackEntity;
        protected Entity RightHandPlaybackEntity;

        protected bool RunUpdate;

        protected abstract List<SmartglovesComponent> GetConnectedSmartgloves();
        protected bool HasPlaybackEntities => LeftHandPlaybackEntity != null && RightHandPlaybackEntity != null;

        protected ILogger _logger;

        protected void Initialize(CoilProComponent coilProComponent)
        {
            _coilProComponent = coilProComponent;

            AllCoilConnectedSmartgloves.Clear();
            // This list is filled before SetUpdateUIOnUpdate runs, because that method reads its
            // count.
            AllCoilConnectedSmartgloves.AddRange(coilProComponent.entity.world.GetCoilConnectedSmartgloves(
                null, false, false, false, true));

            ConnectedSmartgloves.Clear();
            ConnectedSmartgloves.AddRange(GetConnectedSmartgloves());

            SetUpdateUIOnUpdate();
            RaiseOnValueChanged();
        }

        private void SetUpdateUIOnUpdate()
        {
            // Per-frame refresh runs only outside clip isolation and only when at least one
            // coil-connected glove was found; with zero gloves RunUpdate stays false and
            // LateUpdate does nothing.
            RunUpdate = !StudioUIManager.uiContextManager.IsInClipIsolationMode.Value && AllCoilConnectedSmartgloves.Count > 0;
        }

        protected virtual void UpdateUIValues()
        {
            _connectedSmartglovesInstancer.UpdateAllEntriesCoilData();
            RaiseOnValueChanged();
        }

        public virtual void ResetDiagnosticData()
        {
            // AllCoilConnectedSmartgloves and RunUpdate keep their values until the next
            // Initialize.
            _coilProComponent = null;
            ConnectedSmartgloves.Clear();
            RaiseOnValueChanged();
        }

        /// <summary>
        /// An empty list yields false, which gives the "No Coil Pro detected" status and the red
        /// status colour.
        /// </summary>
        private bool IsCoilProLive() => AllCoilConnectedSmartgloves.Exists(x => x.IsCoilProAvailable());
    }
}
