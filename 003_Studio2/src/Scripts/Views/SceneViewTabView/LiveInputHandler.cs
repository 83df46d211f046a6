/*
 * Tracks live capture sources (body, face and glove live actions) for the scene outliner. Each
 * live action is wrapped in a UILiveInput, and both objects are stored under the action's guid.
 * The live action's events then keep the outliner, the paired actor and this class's own events in
 * sync with whether data is arriving. Subscriptions to the device list follow each device's status
 * updates, so display names and rename permissions track the hardware. SetView must be called
 * before any live action is registered, because registration immediately adds or removes an
 * outliner item through the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders;
using DeviceLibrary;
using DeviceLibrary.Helpers;
using DeviceLibrary.Interfaces;
using DeviceLibrary.Models;
using Entities.Animation.Actions.LiveActions;
using Entities.Persistence.Notifications;
using Jalvorix.Smartsuit;
using Serilog;
using StudioRuntimes;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.Managers;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class LiveInputHandler : IDisposable
    {
        public event EventHandler<UILiveInput> onLiveStateChanged;
        public event EventHandler<UILiveInput> onCoilProConnectedStateChanged;

        /// <summary>
        /// Both dictionaries are keyed by the live action's guid and always change together:
        /// entries are added in ConvertBaseLiveActionToUILiveInput and removed in RemoveUILiveInput
        /// or ClearLiveInputDictionaries, so a guid in one is also in the other.
        /// </summary>
        private readonly Dictionary<Guid, UILiveInput> _guidToUILiveInputDict =
            new Dictionary<Guid, UILiveInput>();

        private readonly Dictionary<Guid, BaseLiveAction> _guidToBaseLiveActionDict =
            new Dictionary<Guid, BaseLiveAction>();

        private IStudioScene _activeScene;
        private ISceneOutlinerView _view;
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;

        public LiveInputHandler(IStudioMixPanelTrackingManager mixPanelTrackingManager)
        {
            _mixPanelTrackingManager = mixPanelTrackingManager;

            // Devices already in the collection are hooked up before subscribing to the
            // collection, so status updates reach this class from both existing and newly added
            // devices.
            foreach (var device in StudioRuntimeUnity.UsbAndWifiDevices)
            {
                OnDeviceAdded(device);
            }

            StudioRuntimeUnity.UsbAndWifiDevices.onItemAdded += UsbAndWifiDevices_onItemAdded;
            StudioRuntimeUnity.UsbAndWifiDevices.onItemRemoved += UsbAndWifiDevices_onItemRemoved;
        }

        public void Dispose()
        {
            StudioRuntimeUnity.UsbAndWifiDevices.onItemAdded -= UsbAndWifiDevices_onItemAdded;
            StudioRuntimeUnity.UsbAndWifiDevices.onItemRemoved -= UsbAndWifiDevices_onItemRemoved;

            ClearLiveInputDictionaries();
        }

        public void SetView(ISceneOutlinerView view) => _view = view;

        public void SetActiveScene(IStudioScene scene) => _activeScene = scene;

        public void ClearLiveInputDictionaries()
        {
            _guidToUILiveInputDict.Clear();
            _guidToBaseLiveActionDict.Clear();
        }

        private void UsbAndWifiDevices_onItemAdded(object sender, IDevice e) => OnDeviceAdded(e);

        private void OnDeviceAdded(IDevice device)
        {
            device.onDeviceStatusUpdate += Device_onDeviceStatusUpdate;
        }

        private void UsbAndWifiDevices_onItemRemoved(object sender, IDevice e) =>
            e.onDeviceStatusUpdate -= Device_onDeviceStatusUpdate;

        /// <summary>
        /// The sender is treated as an IDevice. Nothing happens unless a registered live action
        /// uses that device's ID.
        /// </summary>
        private void Device_onDeviceStatusUpdate(object sender, EventArgs e) =>
            UpdateLiveInputDeviceName((sender as IDevice).DeviceID);

        public List<UILiveInput> GetUILiveInputsInScene() => _guidToUILiveInputDict.Values.ToList();

        public UILiveInput CreateUILiveInputFromBaseLiveAction(BaseLiveAction baseLiveAction)
        {
            // Coil Pro actions get no outliner entry: null is returned before anything is
            // registered or subscribed, so callers must handle a null result.
            if (baseLiveAction is CoilProLiveAction)
            {
                return null;
            }

            // Conversion registers the input in both dictionaries first; SetLiveState and
            // SetCoilProAvailableState look the input up by guid and would throw
            // KeyNotFoundException if called earlier.
            var uiLiveInput = ConvertBaseLiveActionToUILiveInput(baseLiveAction);

            baseLiveAction.onDataReceiverLiveStateChanged += BaseLiveAction_onDataReceiverLiveStateChanged;
            // Applies the current state at once, so an action that is already live appears in the
            // outliner without waiting for a state-change event.
            SetLiveState(baseLiveAction);

            if (baseLiveAction is SmartgloveLiveAction sgLiveAction)
            {
                sgLiveAction.OnCoilProAvailableStateChanged += SgLiveAction_OnCoilProAvailableStateChanged;
                // The glove's current Coil Pro availability is applied now, as live state is
                // above; later changes arrive through the event.
                SetCoilProAvailableState(sgLiveAction, sgLiveAction.IsCoilProAvailable);
            }

            return uiLiveInput;
        }

        /// <summary>
        /// The input's guid must be registered, or the lookup throws KeyNotFoundException. The live
        /// action is fetched before the dictionary entries are dropped because it is needed to
        /// detach the handlers.
        /// </summary>
        public void RemoveUILiveInput(UILiveInput uiLiveInput)
        {
            var liveAction = GetBaseLiveActionFromGuid(uiLiveInput.Guid);
            liveAction.onDataReceiverLiveStateChanged -= BaseLiveAction_onDataReceiverLiveStateChanged;
            _view.RemoveOutlinerItem(uiLiveInput);
            _guidToUILiveInputDict.Remove(uiLiveInput.Guid);
            _guidToBaseLiveActionDict.Remove(uiLiveInput.Guid);

            if (liveAction is SmartgloveLiveAction sgLiveAction)
            {
                sgLiveAction.OnCoilProAvailableStateChanged -= SgLiveAction_OnCoilProAvailableStateChanged;
            }
        }

        private void BaseLiveAction_onDataReceiverLiveStateChanged(object sender, bool isLive) =>
            SetLiveState(sender as BaseLiveAction);

        /// <summary>
        /// The outliner's contents follow IsDataReceiverLive rather than the event's flag: live
        /// inputs are added to the view, others removed. The rename state is refreshed on going
        /// live because the device may have changed meanwhile.
        /// </summary>
        private void SetLiveState(BaseLiveAction baseLiveAction)
        {
            var uiLiveInput = _guidToUILiveInputDict[baseLiveAction.guid];

            var isLive = baseLiveAction.IsDataReceiverLive();

            uiLiveInput.SetIsLive(isLive);
            // The paired actor, if any, is told to refresh so it can show its input's new live
            // state.
            uiLiveInput.PairedActor?.RaiseOnValueUpdated();

            if (isLive)
            {
                _view.AddOutlinerItem(uiLiveInput);
                UpdateLiveInputRenameState(uiLiveInput, baseLiveAction);
            }
            else
            {
                _view.RemoveOutlinerItem(uiLiveInput);
            }

            onLiveStateChanged?.Invoke(this, uiLiveInput);
        }

        private void SgLiveAction_OnCoilProAvailableStateChanged(object sender,
            Entities.Animation.Actions.LiveActions.SmartglovesCoilProAvailableEventArg e) =>
            SetCoilProAvailableState(sender as SmartgloveLiveAction, e.IsCoilProAvailable);

        private void SetCoilProAvailableState(SmartgloveLiveAction liveAction, bool isCoilProAvailable)
        {
            var uiLiveInput = _guidToUILiveInputDict[liveAction.guid];
            uiLiveInput.SetHasCoilSignal(isCoilProAvailable);
            onCoilProConnectedStateChanged?.Invoke(this, uiLiveInput);
        }

        public UILiveInput ConvertBaseLiveActionToUILiveInput(BaseLiveAction baseLiveAction)
        {
            // The type starts as NONE and every supported case below overwrites it along with the
            // matching action field.
            var senderArgs = new DragAndDropSenderInitializationArgs(DragAndDropObjectType.NONE);

            switch (baseLiveAction)
            {
                case BodyCaptureLiveAction bodyLiveAction:
                    senderArgs.senderTypes = DragAndDropObjectType.INPUT_DEVICE_BODY;
                    senderArgs.suitLiveAction = bodyLiveAction;
                    break;

                case FaceCaptureLiveAction faceLiveAction:
                    senderArgs.senderTypes = DragAndDropObjectType.INPUT_DEVICE_FACE;
                    senderArgs.faceLiveAction = faceLiveAction;
                    break;

                case SmartgloveLiveAction glovesLiveAction:
                    // IsRight true gives the right-hand drag type and false the left, so one glove
                    // action maps to exactly one hand.
                    senderArgs.senderTypes = glovesLiveAction.IsRight
                        ? DragAndDropObjectType.INPUT_DEVICE_HAND_RIGHT
                        : DragAndDropObjectType.INPUT_DEVICE_HAND_LEFT;
                    senderArgs.gloveLiveAction = glovesLiveAction;
                    break;

                default:
                    // Unsupported types, including a Coil Pro action passed here directly, throw
                    // before any dictionary entry is made.
                    throw new NotImplementedException(
                        $"BaseLiveAction of type {baseLiveAction.GetType()} is not supported in the LiveInputHandler");
            }

            var uiLiveInput = new UILiveInput(baseLiveAction.GetDisplayName(), baseLiveAction.guid,
                DeviceLibraryHelper.GetInputDevice(baseLiveAction),
                senderArgs);

            UpdateLiveInputRenameState(uiLiveInput, baseLiveAction);

            // Dictionary.Add throws ArgumentException on a duplicate guid, so an action can be
            // converted only once until it is removed or the dictionaries are cleared.
            _guidToUILiveInputDict.Add(baseLiveAction.guid, uiLiveInput);
            _guidToBaseLiveActionDict.Add(uiLiveInput.Guid, baseLiveAction);

            return uiLiveInput;
        }

        /// <summary>
        /// Unlike CreateUILiveInputFromBaseLiveAction, this overload only converts and registers:
        /// it neither subscribes to state events nor applies the live state. If one element throws,
        /// the elements before it stay registered.
        /// </summary>
        public List<UILiveInput> ConvertBaseLiveActionToUILiveInput(
            List<BaseLiveAction> baseLiveActions)
        {
            var uiLiveInputs = new List<UILiveInput>();
            foreach (var baseLiveAction in baseLiveActions)
            {
                uiLiveInputs.Add(ConvertBaseLiveActionToUILiveInput(baseLiveAction));
            }

            return uiLiveInputs;
        }

        public UILiveInput GetUIInputFromGuid(Guid guid) => _guidToUILiveInputDict[guid];

        public BaseLiveAction GetBaseLiveActionFromGuid(Guid guid) => _guidToBaseLiveActionDict[guid];

        public void RenameLiveInputInScene(RenameEntryArgs renameEntryArgs) =>
            RenameEntry(renameEntryArgs.Entry, renameEntryArgs.NewName);

        /// <summary>
        /// Being async void, nothing can reach the caller, so every failure ends in a popup here:
        /// an ErrorCodeException shows its own code, and anything else, such as a non-UILiveInput
        /// entry, shows DEVICE_RENAME_FAILED.
        /// </summary>
        private async void RenameEntry(ISceneOutlinerItem entry, string newName)
        {
            try
            {
                if (entry is not UILiveInput uiLiveInput)
                {
                    throw new InvalidCastException($"{entry.Name} is not of type {typeof(UILiveInput)}");
                }

                await RenameDevice(uiLiveInput, newName);
            }
            catch (ErrorCodeException codedException)
            {
                ErrorPopupPanel.ShowMessage(codedException);
            }
            catch (Exception ex)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_RENAME_FAILED, ex);
            }
        }

        /// <summary>
        /// Only devices reachable as IWiFiDevice can be renamed; any failure, including a missing
        /// device, shows DEVICE_RENAME_FAILED. The finally block clears the saving flag after both
        /// success and failure.
        /// </summary>
        private async Task RenameDevice(UILiveInput uiLiveInput, string newName)
        {
            try
            {
                var liveAction = _guidToBaseLiveActionDict[uiLiveInput.Guid];

                if (!liveAction.TryGetDevice<IWiFiDevice>(out var device))
                {
                    throw new InvalidOperationException(
                        $"{liveAction.DeviceID} not found as a {typeof(IWiFiDevice)}");
                }

                await device.RenameDevice(newName, _mixPanelTrackingManager);
            }
            catch (Exception ex)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DEVICE_RENAME_FAILED, ex);
            }
            finally
            {
                uiLiveInput.SetSavingName(false);
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unregistered guid and InvalidOperationException when
        /// the device isn't an IWiFiDevice; neither is caught here. On success, the built items are
        /// pushed onto the outliner item itself.
        /// </summary>
        public void GetContextMenuItems(ISceneOutlinerItem sceneLeftPanelItem)
        {
            var liveAction = _guidToBaseLiveActionDict[sceneLeftPanelItem.Guid];

            if (!liveAction.TryGetDevice<IWiFiDevice>(out var device))
            {
                throw new InvalidOperationException($"{liveAction.DeviceID} not found as a {typeof(IWiFiDevice)}");
            }

            var menuBuilder = new LiveInputContextMenuBuilder(device, liveAction, sceneLeftPanelItem as UILiveInput,
                _activeScene,
                _mixPanelTrackingManager);

            sceneLeftPanelItem.SetContextMenuItems(menuBuilder.GetContextMenuItems());
        }

        public void UpdateLiveInputDeviceName(string deviceID)
        {
            // Only the first action using this device ID is updated; an ID with no registered
            // action is ignored.
            var liveAction = _guidToBaseLiveActionDict.Values.FirstOrDefault(x => x.DeviceID == deviceID);

            if (liveAction == null)
            {
                return;
            }

            var uiLiveInput = _guidToUILiveInputDict[liveAction.guid];
            uiLiveInput.SetName(liveAction.GetDisplayName());

            UpdateLiveInputRenameState(uiLiveInput, liveAction);
        }

        public void UpdateLiveInputRenameState(UILiveInput uiLiveInput, BaseLiveAction baseLiveAction)
        {
            // A Wi-Fi device decides the result: whether it supports a custom name, plus its
            // current custom name. Any other case makes the input non-renamable with no custom
            // name.
            if (baseLiveAction.TryGetDevice(out IWiFiDevice device))
            {
                uiLiveInput.SetCanBeRenamed(device.SupportsCustomName, device.CustomName);
                return;
            }

            // Default case if no device is associated with the base live action
            uiLiveInput.SetCanBeRenamed(false, null);
        }

        /// <summary>
        /// Returns the actors paired to inputs that are currently live; disconnected inputs are
        /// skipped even if paired.
        /// </summary>
        public List<UIActor> GetActorsWithPairedLiveInput()
        {
            return _guidToUILiveInputDict.Values
                .Where(x => x.IsLive && x.PairedActor != null)
                .Select(x => x.PairedActor)
                .ToList();
        }

        /// <summary>
        /// True when at least one input that is not live still has an actor paired; an empty
        /// handler gives false.
        /// </summary>
        public bool HasAnyActorPairedDisconnectedInputDevices()
        {
            return _guidToUILiveInputDict.Values.ToList().Exists(x => !x.IsLive && x.HasPairedActor);
        }

        /// <summary>
        /// Every input paired to this actor is unpaired, since more than one input may share the
        /// same actor.
        /// </summary>
        public void RemovePairedActorFromLiveInputs(UIActor actor)
        {
            foreach (var liveInput in _guidToUILiveInputDict.Values)
            {
                if (liveInput.PairedActor == actor)
                {
                    liveInput.UnpairActor();
                }
            }
        }
    }
}
