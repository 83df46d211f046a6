/*
 * Turns error codes and exceptions into user-facing error popups and shows them one at a time on a
 * single panel instance. The static ShowMessage entry points copy the current log files under a
 * timestamped name, resolve a title, description and link for the code (or for a USB command
 * exception), and add the result to a queue. A main-thread callback then opens the panel if it is
 * not already visible. A message whose error code is already queued or already shown is merged
 * into that entry's repeat counter instead of being queued again. Closing the panel clears the
 * shown message and pulls the next one from the front of the queue, and the read-only properties
 * and button handlers all work from that shown message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.UI;
using Assets.Studio2.Scripts.Views.SceneView.UI;
using DeviceLibrary;
using DeviceLibrary.Exceptions;
using Entities.Abstractions.Helper;
using Entities.Abstractions.Helper.IO;
using Entities.Persistence.Notifications;
using Jalvorix.Smartsuit.Studio;
using Serilog;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.Managers;
using UnityEngine;
using ILogger = Serilog.ILogger;

namespace Studio2.Scripts.UI.MessageBox {
    /// <summary>
    /// One queued or shown error: the resolved display message, the exception it came from, the
    /// copied log file name, and the Unity object used as logging context.
    /// </summary>
    public class MessageData {
        public ErrorMessage ErrorMessage;
        public Exception Exception;
        /// <summary>
        /// Starts at 0 and is incremented once for each later call with the same error code that
        /// arrives while this entry waits or is shown; 0 means no counter is displayed.
        /// </summary>
        public int RepeatedTimes;
        public string LogfileName;
        public UnityEngine.Object Object;
    }

    /// <summary>
    /// Treats two messages as equal when their error codes match, ignoring exception, log file and
    /// object, which lets EnqueueMessage keep at most one queued entry per code. Two nulls compare
    /// equal and a single null does not.
    /// </summary>
    class MessageDataComparer : IEqualityComparer<MessageData> {
        public bool Equals(MessageData b1, MessageData b2) {
            if (b2 == null && b1 == null)
                return true;
            if (b1 == null || b2 == null)
                return false;
            if (b1.ErrorMessage.ErrorCode == b2.ErrorMessage.ErrorCode)
                return true;
            return false;
        }

        /// <summary>
        /// Hashes the code's string form, so equal codes give equal hashes, as Equals requires.
        /// </summary>
        public int GetHashCode(MessageData obj) {
            return obj.ErrorMessage.ErrorCode.ToString().GetHashCode();
        }
    }

    public class ErrorPopupPanel : PopupFloatingPanelSerializedProperty {
        /// <summary>
        /// Last fallback for the description, used when neither the message nor the exception's
        /// base cause carries any non-blank text.
        /// </summary>
        private const string DEFAULT_ERROR_DESCRIPTION = "Something went wrong.";

        /// <summary>
        /// Guidelines shown for any message that sets none of its own.
        /// </summary>
        private const string DEFAULT_ERROR_GUIDELINES =
            "Please try again, restart Studio or contact support. Remember to provide the error logfile.";

        /// <summary>
        /// Set explicitly on the calibration entries below, replacing the general default for those
        /// codes.
        /// </summary>
        private const string DEFAULT_ERROR_GUIDELINES_CALIBRATION =
            "Please try again and ensure the required calibration states are retained throughout the calibration.";

        /// <summary>
        /// Lookup table from error code to title and, for some entries, guidelines and a help
        /// article. GetErrorMessage searches it with Find, which returns the first match, so for a
        /// code listed more than once the earlier entry is the one used.
        /// </summary>
        private static readonly List<ErrorMessage> s_errorList = new List<ErrorMessage> {
            new ErrorMessage {
                // Entry 0 must stay first: codes with no match fall back to a copy of it carrying
                // the requested code.
                ErrorTitle = "Unknown error",
                ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.UNKNOWN,
                HelpArticle = HelpArticles.HELP_CENTER_HOME
            },
            new ErrorMessage { ErrorTitle = "Runtime error", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.STUDIO_RUNTIME },
            new ErrorMessage { ErrorTitle = "Failed to login", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.LOGIN_FAILED },
            new ErrorMessage { ErrorTitle = "Failed to load team", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.LOADING_TEAM_FAILED },
            new ErrorMessage { ErrorTitle = "Failed to load scene", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.LOADING_SCENE_FAILED },
            new ErrorMessage {
                ErrorTitle = "Failed to add actor from preset", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.SCENE_ADD_ACTOR_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to set actor as clip target", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.SET_CLIP_ACTOR_TARGET_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to start recording", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.RECORDING_START_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to process recorded clip", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.RECORDING_STOP_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to create folder", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.CREATE_CLIP_FOLDER_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to delete scene asset", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.DELETE_SCENE_ASSET_FAILED
            },
            new ErrorMessage { ErrorTitle = "Failed to delete clip", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.DELETE_SCENE_ASSET_FAILED },
            new ErrorMessage {
                ErrorTitle = "Failed to delete asset component", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.DELETE_ASSET_COMPONENT_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to delete clip folder ", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.DELETE_CLIP_FOLDER_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to pair body input device", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.PAIR_BODY_TO_ACTOR_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to pair hand input device", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.PAIR_HAND_TO_ACTOR_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to pair face input device", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.PAIR_FACE_TO_ACTOR_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to retarget Actor to Character", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.RETARGET_ACTOR_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to move clip to folder", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.MOVE_CLIP_TO_FOLDER_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Asset could not be rendered", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.ASSET_FAILED_TO_RENDER
            },
            new ErrorMessage {
                ErrorTitle = "Failed to edit Actor profile", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.MULTI_ACTOR_CALIBRATION_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to calibrate Actor",
                ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.CALIBRATION_UNEXPECTED_EXCEPTION_SINGLE,
                ErrorGuidelines = DEFAULT_ERROR_GUIDELINES_CALIBRATION,
                HelpArticle = HelpArticles.CALIBRATION_GUIDE
            },
            new ErrorMessage {
                ErrorTitle = "Failed to calibrate multiple Actors",
                ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.CALIBRATION_UNEXPECTED_EXCEPTION_MANY,
                ErrorGuidelines = DEFAULT_ERROR_GUIDELINES_CALIBRATION,
                HelpArticle = HelpArticles.CALIBRATION_GUIDE
            },
            new ErrorMessage {
                ErrorTitle = "Calibration not allowed",
                ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.CALIBRATION_NOT_ALLOWED,
                ErrorGuidelines = DEFAULT_ERROR_GUIDELINES_CALIBRATION,
                HelpArticle = HelpArticles.CALIBRATION_GUIDE
            },
            new ErrorMessage {
                ErrorTitle = "Actor calibration not allowed",
                ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.CALIBRATION_NOT_ALLOWED_FOR_ACTOR,
                ErrorGuidelines = DEFAULT_ERROR_GUIDELINES_CALIBRATION,
                HelpArticle = HelpArticles.CALIBRATION_GUIDE
            },
            new ErrorMessage {
                ErrorTitle = "Coil Pro calibration not allowed",
                ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.COIL_PRO_CALIBRATION_NOT_ALLOWED_FOR_ACTOR,
                ErrorGuidelines = DEFAULT_ERROR_GUIDELINES_CALIBRATION,
                HelpArticle = HelpArticles.COIL_PRO_CALIBRATION_GUIDE
            },
            new ErrorMessage {
                ErrorTitle = "No live devices to calibrate",
                ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.CALIBRATION_NO_DEVICE_SET,
                ErrorGuidelines = DEFAULT_ERROR_GUIDELINES_CALIBRATION,
                HelpArticle = HelpArticles.CALIBRATION_GUIDE
            },
            new ErrorMessage {
                ErrorTitle = "Failed to create Actor preset", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.CREATE_ACTOR_PRESET_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to update Actor preset", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.UPDATE_ACTOR_PRESET_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to delete actor profile", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.DELETE_ACTOR_PRESET_FAILED
            },
            new ErrorMessage { ErrorTitle = "Failed to export clips", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.EXPORT_CLIPS_FAILED },
            new ErrorMessage {
                ErrorTitle = "Failed to save file", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.EXPORT_CLIPS_FAILED_IO_EXCEPTION
            },
            new ErrorMessage { ErrorTitle = "Failed to create scene", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.CREATE_SCENE_FAILED },
            new ErrorMessage { ErrorTitle = "Failed to create project", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.CREATE_PROJECT_FAILED },
            new ErrorMessage { ErrorTitle = "Failed to update scene", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.UPDATE_SCENE_FAILED },
            new ErrorMessage { ErrorTitle = "Failed to update project", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.UPDATE_PROJECT_FAILED },
            new ErrorMessage { ErrorTitle = "Failed to delete scene", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.DELETE_SCENE_FAILED },
            new ErrorMessage { ErrorTitle = "Failed to delete project", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.DELETE_PROJECT_FAILED },
            new ErrorMessage {
                ErrorTitle = "Failed to copy sample scene", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.COPY_SAMPLE_SCENE_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Your team role cannot perform this action", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.INSUFFICIENT_ROLE
            },
            new ErrorMessage { ErrorTitle = "Failed to copy scene", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.COPY_SCENE_FAILED },
            new ErrorMessage {
                ErrorTitle = "Failed to create or update", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.CREATE_UPDATE_ASSET_FAILED
            },
            new ErrorMessage { ErrorTitle = "Failed to search", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.MOTION_LIBRARY_SEARCH_FAILED },
            new ErrorMessage {
                ErrorTitle = "Failed to update cart", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.MOTION_LIBRARY_UPDATE_CART_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to empty cart", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.MOTION_LIBRARY_EMPTY_CART_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to checkout cart", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.MOTION_LIBRARY_CHECKOUT_CART_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to download", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.MOTION_LIBRARY_DOWNLOAD_FBX_ASSET_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to initialize", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.MOTION_LIBRARY_INITIALIZE_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to search for Category",
                ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.MOTION_LIBRARY_CATEGORY_SEARCH_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to search for Publisher",
                ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.MOTION_LIBRARY_PUBLISHER_SEARCH_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to apply filter",
                ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.MOTION_LIBRARY_FACETED_FILTER_TOGGLE_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to search", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.MOTION_LIBRARY_CATEGORY_SEARCH_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to generate log file", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.DEVICE_GENERATE_LOGFILE_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to install firmware", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.DEVICE_FIRMWARE_UPDATE_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to update the device name", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.DEVICE_RENAME_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to toggle Boost Mode", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.DEVICE_BOOST_MODE_TOGGLED_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to get local IP addresses",
                ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.DEVICE_MANAGER_WIFI_LOCAL_IP_ADDRESSES_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to scan for WiFi networks", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.DEVICE_WIFI_NETWORKS_SCAN_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to apply WiFi settings", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.DEVICE_WIFI_APPLY_SETTINGS_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to auto-fill selected network info",
                ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.DEVICE_WIFI_FILL_NETWORK_INFO_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to retrieve firmware data", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.DEVICE_FIRMWARE_DATA_LOAD_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to set sensors to bootloader mode",
                ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.DEVICE_SET_SENSORS_TO_BOOT_FAILED
            },
            new ErrorMessage { ErrorTitle = "Failed to connect to app", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.DEVICE_APP_PAIR_FAILED },
            new ErrorMessage {
                ErrorTitle = "Failed to disconnect from app", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.DEVICE_APP_UNPAIR_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Device firmware check failed", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.DEVICE_FIRMWARE_CHECK_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Could not find device firmware files",
                ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.DEVICE_FIRMWARE_FILE_NOT_FOUND
            },
            new ErrorMessage {
                ErrorTitle = "USB device error", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.DEVICE_USB_ERROR
            },
            new ErrorMessage {
                ErrorTitle = "Failed to load active team's subscription plan",
                ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.ENTITLEMENT_LOAD_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Not available on current subscription plan", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.ENTITLEMENT_MISSING
            },
            new ErrorMessage {
                ErrorTitle = "Failed to activate Face Capture trial",
                ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.FACE_CAPTURE_TRIAL_ACTIVATION_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Drag'n'drop action failed", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.DRAG_AND_DROP_FAILED
            },
            new ErrorMessage {
                ErrorTitle = "Failed to submit input field", ErrorCode = Studio2.Scripts.UI.MessageBox.ErrorCode.INPUT_FIELD_SUBMIT_FAILED
            }
        };

        /// <summary>
        /// The one panel that every static call works through; ShowMessage and CopyErrorLogFile
        /// dereference it, so an instance must have run Awake before they are called.
        /// </summary>
        private static ErrorPopupPanel s_instance;
        /// <summary>
        /// The message currently on screen, or null when none is; every display property and button
        /// handler reads from it.
        /// </summary>
        private MessageData _messageShown;

        /// <summary>
        /// Messages waiting their turn, in arrival order; index 0 is shown next.
        /// </summary>
        private readonly List<MessageData> _messagesToShow = new List<MessageData>();

        /// <summary>
        /// Filled by the dependency injection attribute rather than in code here.
        /// </summary>
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;

        /// <summary>
        /// Display text for the repeat counter, kept empty when there are no repeats.
        /// </summary>
        public string MessageRepeatNumber { get; private set; } = "";
        private ILogger _logger;

        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.MESSAGE_BOX;

        /// <summary>
        /// Static so callers can record exceptions before any panel instance exists; Start replays
        /// them once the panel is ready.
        /// </summary>
        private static readonly List<Exception> s_exceptionsThrownInAwake = new List<Exception>();

        public static void AddAwakeException(Exception exception) => s_exceptionsThrownInAwake.Add(exception);

        /// <summary>
        /// The logger is created before the duplicate check, so a second instance still has a
        /// logger while it destroys itself. Only the first instance becomes s_instance; a later one
        /// removes this component and leaves the first in place.
        /// </summary>
        protected override void Awake() {
            base.Awake();

            _logger = Logger.GetLogger<ErrorPopupPanel>().WithUnityContext(this);

            if (s_instance != null && s_instance != this) {
                Destroy(this);
                return;
            }

            s_instance = this;
        }

        /// <summary>
        /// Runs after Awake, so s_instance is set when the recorded exceptions are replayed. Each
        /// one is shown under the UNKNOWN code, and the static list is then emptied because it
        /// outlives this component.
        /// </summary>
        protected override void Start() {
            base.Start();

            foreach (var exception in s_exceptionsThrownInAwake) {
                ShowMessage(Studio2.Scripts.UI.MessageBox.ErrorCode.UNKNOWN, exception);
            }

            s_exceptionsThrownInAwake.Clear();
        }

        /// <summary>
        /// Collapses the stacktrace so the next message opens collapsed. The queue only advances
        /// when a message was actually shown, and clearing _messageShown first lets
        /// ShowNextAvailableMessage take the next entry.
        /// </summary>
        protected override void OnPanelClose() {
            base.OnPanelClose();

            StacktraceExpanded = false;

            if (_messageShown == null)
                return;

            _messageShown = null;
            ShowNextAvailableMessage();
        }

        /// <summary>
        /// Takes the code and metadata from the exception. The inner exception, when present,
        /// becomes the message's exception, so the description, stacktrace and help link come from
        /// the underlying cause rather than the wrapper.
        /// </summary>
        public static void ShowMessage(ErrorCodeException exception, UnityEngine.Object obj = null) {
            ShowMessage(exception.errorCode, exception.InnerException ?? exception, obj, exception.metadata);
        }

        /// <summary>
        /// Resolves the message, enqueues it, schedules display on the main thread, then reports it
        /// to tracking. Enqueueing happens on the caller's thread, while opening the panel is
        /// marshalled through AsyncThread.
        /// </summary>
        public static void ShowMessage(ErrorCode errorCode,
                                       Exception exception,
                                       UnityEngine.Object obj = null,
                                       Dictionary<string, object> metadata = null) {
            // The copy runs on every call, including calls later merged into an existing entry; a
            // merged entry keeps the log file name from its first call.
            var logFileName = CopyErrorLogFile();
            var msg = GetErrorMessage(errorCode, exception);

            // The exception's HelpLink is used only when the resolved message has no URL of its
            // own, so a USB error table URL takes precedence.
            if (string.IsNullOrWhiteSpace(msg.Url) && !string.IsNullOrWhiteSpace(exception?.HelpLink)) {
                msg.Url = exception.HelpLink;
            }

            var newMessage = new MessageData {
                ErrorMessage = msg,
                RepeatedTimes = 0,
                Exception = exception,
                LogfileName = logFileName,
                Object = obj
            };

            s_instance.EnqueueMessage(newMessage);

            AsyncThread.RunOnMainThread(() => { s_instance.ShowNextAvailableMessage(); });

            // Tracking runs for every call, merged repeats included, and USB command exceptions
            // are tracked a second time with their own details.
            s_instance._mixPanelTrackingManager.TrackNewErrorMessage(msg, exception, metadata);

            if (exception is USBCommandException usbCommandException) {
                s_instance._mixPanelTrackingManager.TrackUSBCommandError(usbCommandException);
            }
        }

        /// <summary>
        /// For a USB command exception, builds a fresh message that keeps the caller's code but
        /// takes the result code, title, description and URL from the USB error table. Otherwise it
        /// uses the first table entry with that code and a non-null title. If there is none, it
        /// returns a copy of entry 0, titled as unknown and linked to the help centre home, with
        /// the requested code, so the popup still shows the real code.
        /// </summary>
        private static ErrorMessage GetErrorMessage(ErrorCode errorCode, Exception exception) {
            if (exception is USBCommandException usbCommandException) {
                var info = USBErrorCodes.GetErrorInfo(usbCommandException.resultCode,
                                                      usbCommandException.errorCodeType);
                return new ErrorMessage {
                    ErrorCode = errorCode,
                    UsbResultCode = info.errorCode,
                    ErrorTitle = info.title,
                    ErrorDescription = info.description,
                    Url = info.url
                };
            }

            return s_errorList.Find(x => x.ErrorCode == errorCode) is { ErrorTitle: not null } known ? known : s_errorList[0] with { ErrorCode = errorCode };
        }

        /// <summary>
        /// Three cases: a code already queued raises that entry's counter, a code equal to the
        /// shown one raises the on-screen counter immediately, and anything else is appended. For
        /// example, three calls with code A while A waits leave one entry with RepeatedTimes 2.
        /// Bindings are notified in every case.
        /// </summary>
        private void EnqueueMessage(MessageData newMessage) {
            var msgComparer = new MessageDataComparer();
            var isMessageListContainingMessage = _messagesToShow.Contains(newMessage, msgComparer);
            if (isMessageListContainingMessage) {
                // Uses the same code test as the comparer, so the index exists once Contains has
                // returned true.
                var index = _messagesToShow.FindIndex(x => x.ErrorMessage.ErrorCode == newMessage.ErrorMessage.ErrorCode);
                _messagesToShow[index].RepeatedTimes++;
            }
            else if (_messageShown != null && newMessage.ErrorMessage.ErrorCode == _messageShown.ErrorMessage.ErrorCode) {
                _messageShown.RepeatedTimes++;
                UpdateMessageCounter(_messageShown.RepeatedTimes);
            }
            else {
                s_instance._messagesToShow.Add(newMessage);
            }

            RaiseOnValueChanged();
        }

        /// <summary>
        /// Leaves the message queued when the panel is already visible; it is picked up when
        /// OnPanelClose calls back in. Taking index 0 and removing it keeps arrival order.
        /// </summary>
        private void ShowNextAvailableMessage() {
            if (_messagesToShow.Count == 0)
                return;

            if (IsVisible)
                return;

            _messageShown = _messagesToShow[0];
            _messagesToShow.RemoveAt(0);

            UpdateMessageBox(_messageShown);
        }

        /// <summary>
        /// Logs against the message's object when one was given, so the log entry points at the
        /// failing component, otherwise at the panel. It then sets the counter and opens the panel
        /// before notifying bindings.
        /// </summary>
        private void UpdateMessageBox(MessageData message) {
            _logger.WithUnityContext(message.Object ?? this)
                   .Error(message.Exception, message.ErrorMessage.ErrorTitle);

            UpdateMessageCounter(message.RepeatedTimes);
            OpenFloatingPanel();

            RaiseOnValueChanged();
        }

        /// <summary>
        /// For example, 0 gives an empty string and 3 gives "3".
        /// </summary>
        private void UpdateMessageCounter(int counter) => MessageRepeatNumber = counter > 0 ? counter.ToString() : "";

        /// <summary>
        /// The D format prints the enum's numeric value rather than its name. A positive USB result
        /// code is appended in parentheses, so hypothetical values 42 and 7 give "42 (7)". It
        /// returns null when nothing is shown.
        /// </summary>
        private string GetErrorCodeText() {
            if (_messageShown == null)
                return null;

            var errorCode = $"{_messageShown.ErrorMessage.ErrorCode:D}";
            if (_messageShown.ErrorMessage.UsbResultCode > 0) {
                errorCode += $" ({_messageShown.ErrorMessage.UsbResultCode:D})";
            }

            return errorCode;
        }

        /// <summary>
        /// Precedence: the message's own description, then the innermost exception's message, then
        /// the default. A USB message therefore shows the USB table text rather than the exception
        /// text.
        /// </summary>
        private string GetErrorDescription() {
            if (_messageShown == null) {
                return null;
            }

            if (!string.IsNullOrWhiteSpace(_messageShown.ErrorMessage.ErrorDescription)) {
                return _messageShown.ErrorMessage.ErrorDescription;
            }

            if (!string.IsNullOrWhiteSpace(_messageShown.Exception?.GetBaseException().Message)) {
                return _messageShown.Exception.GetBaseException().Message;
            }

            return DEFAULT_ERROR_DESCRIPTION;
        }

        /// <summary>
        /// The message's own guidelines when non-blank, otherwise the general default.
        /// </summary>
        private string GetErrorGuidelines() {
            if (_messageShown == null) {
                return null;
            }

            if (!string.IsNullOrWhiteSpace(_messageShown.ErrorMessage.ErrorGuidelines)) {
                return _messageShown.ErrorMessage.ErrorGuidelines;
            }
            
            return DEFAULT_ERROR_GUIDELINES;
        }

        /// <summary>
        /// An exception that was created but never thrown has a null StackTrace, so the stacktrace
        /// section stays hidden for it.
        /// </summary>
        public bool ShowStacktraceContainer => !string.IsNullOrWhiteSpace(ErrorStacktrace);

        public bool StacktraceExpanded { get; private set; }

        public bool HasStacktrace => !string.IsNullOrWhiteSpace(ErrorStacktrace);

        public bool HasHelpArticleUrl => !string.IsNullOrWhiteSpace(ErrorUrl);

        /// <summary>
        /// These properties are null while no message is shown, and the UI binds to them directly.
        /// </summary>
        public string ErrorTitle => _messageShown?.ErrorMessage.ErrorTitle;

        public string ErrorCode => GetErrorCodeText();

        public string ErrorDescription => GetErrorDescription();

        public string ErrorGuidelines => GetErrorGuidelines();

        public string ErrorStacktrace => _messageShown?.Exception?.StackTrace;

        public string ErrorLogFileName => _messageShown?.LogfileName;

        /// <summary>
        /// Chooses the label from the same lookup the button uses, so the text matches the action
        /// taken.
        /// </summary>
        public string ErrorPopupButtonText =>
            TryGetErrorUrl(out _)
                ? "Learn more"
                : "Contact support";

        /// <summary>
        /// Read straight from the shown exception's HelpLink; null when no message or no exception
        /// is present.
        /// </summary>
        public string ErrorUrl => _messageShown?.Exception?.HelpLink;

        /// <summary>
        /// A help article on the message takes precedence and is turned into a URL through
        /// HelpLink. Otherwise the stored Url is used, which came from the USB table or the
        /// exception's HelpLink. It returns true only for a non-blank result.
        /// </summary>
        private bool TryGetErrorUrl(out string errorUrl) {
            errorUrl = null;
            if (_messageShown == null)
                return false;

            if (_messageShown.ErrorMessage.HelpArticle != null) {
                errorUrl = HelpLink.GetUrl(_messageShown.ErrorMessage.HelpArticle.Value);
            }
            else {
                errorUrl = _messageShown.ErrorMessage.Url;
            }

            return !string.IsNullOrWhiteSpace(errorUrl);
        }

        /// <summary>
        /// Copies each runtime log file into the error log location under a prefix of day, month,
        /// year, hour, minute and second joined by underscores. It returns the name of the first
        /// file copied successfully, or null if none were. A failed copy is logged and the loop
        /// moves on to the next file.
        /// </summary>
        private static string CopyErrorLogFile() {
            var prefix = $"{DateTime.Now:dd_MM_yyyy_HH_mm_ss}";

            string logFileName = null;

            foreach (var studioLogFile in StudioRuntimeUnity.StudioLogFiles) {
                var originalFileLogFileName = StudioRuntimeUnity.GetLogFileName(studioLogFile);
                var originalFilePath = System.IO.Path.Combine(StudioRuntimeUnity.LogFilePath, originalFileLogFileName);

                var newLogFileName = prefix + "_" + studioLogFile;
                var newFilePath = StudioRuntimeUnity.GetErrorLogFullPath(newLogFileName ?? "");

                // Because the prefix only has one-second resolution, a second error within the
                // same second finds its target already present. It then returns that existing name
                // at once and copies none of the remaining files.
                if (IOHelper.FileExists(newFilePath))
                    return StudioRuntimeUnity.GetLogFileName(newFilePath);

                try {
                    System.IO.File.Copy(originalFilePath, newFilePath);
                    s_instance._logger.Information("Error log file copied\n" + newFilePath);

                    // Only the first successful copy is recorded, even when later files are also
                    // copied.
                    if (logFileName == null) {
                        logFileName = StudioRuntimeUnity.GetLogFileName(newLogFileName);
                    }
                }
                catch (Exception e) {
                    s_instance._logger.Error(e, "Failed to copy {LogFileName} to {Path}", originalFileLogFileName, newFilePath);
                }
            }
            
            return logFileName;
        }

        /// <summary>
        /// Reset to collapsed by OnPanelClose.
        /// </summary>
        public void ToggleStacktraceExpanded() {
            StacktraceExpanded = !StacktraceExpanded;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Opens the resolved help link when there is one, otherwise the help centre's new-request
        /// page. The tracked action label records which of the two paths was taken.
        /// </summary>
        public void ErrorPopupButtonPressed() {
            var hasErrorUrl = TryGetErrorUrl(out var errorUrl);

            var errorAction = hasErrorUrl ? "help_article" : "contact_support";
            var finalUrl = hasErrorUrl
                ? errorUrl
                : HelpLink.GetUrl(HelpArticles.HELP_CENTER_NEW_REQUEST);
            
            _mixPanelTrackingManager.TrackErrorMessageButtonPressed(ErrorCode, errorAction, finalUrl);
            UrlHyperlink.OpenUrl(finalUrl);
        }

        /// <summary>
        /// The folder is created first, so the open call targets a folder that exists even before
        /// any log has been written.
        /// </summary>
        public void OpenErrorLogFileFolder() {
            _mixPanelTrackingManager.TrackErrorMessageButtonPressed(ErrorCode, "open_logfile_folder", null);
            Jalvorix.CrossPlatform.CreateFolderIfNotExist(StudioRuntimeUnity.LogFilePath);
            Jalvorix.CrossPlatform.OpenFolder(StudioRuntimeUnity.LogFilePath);
        }

        /// <summary>
        /// LogfileName can be null when no log copy succeeded, and that null is passed on as it
        /// stands.
        /// </summary>
        public void OpenErrorLogFile() {
            if (_messageShown == null) {
                _logger.Error("No message shown - no file specified to open");
                return;
            }

            _mixPanelTrackingManager.TrackErrorMessageButtonPressed(ErrorCode, "open_logfile", null);
            StudioRuntimeUnity.OpenErrorLogFile(_messageShown.LogfileName);
        }

        /// <summary>
        /// Exception.ToString includes the type, message, inner exceptions and stack trace, so the
        /// clipboard receives the full chain after zero bytes are stripped out.
        /// </summary>
        public void CopyStacktraceToClipboard() {
            _mixPanelTrackingManager.TrackErrorMessageButtonPressed(ErrorCode, "stacktrace", null);

            GUIUtility.systemCopyBuffer = NormalizeExceptionMessage(_messageShown.Exception);
            NotificationSystem.Log("Copied stacktrace to clipboard",
                                   NotificationType.GENERIC_NOTIFICATION_DARK);
        }

        /// <summary>
        /// UTF-8 encodes U+0000 as a single zero byte, and no other character's encoding contains a
        /// zero byte. Dropping zero bytes therefore removes only NUL characters and leaves every
        /// other character intact.
        /// </summary>
        private string NormalizeExceptionMessage(Exception exception) {
            var formattedString = exception.ToString();
            var bytes = Encoding.UTF8.GetBytes(formattedString);
            var convertedToBytes = bytes.Where(x => x != 0).ToArray();
            return Encoding.UTF8.GetString(convertedToBytes);
        }
    }
}
