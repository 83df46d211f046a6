/*
 * Stores a title, a message, a confirm callback and an error code, then opens the panel and raises
 * a change. Confirm runs the callback once, using IsConfirming to block re-entry, and closes the
 * panel whatever the outcome. Cancel closes the panel only when no confirmation is running.
 */
using System;
using System.Threading.Tasks;
using Jalvorix.Smartsuit.Studio;

namespace Studio2.Scripts.UI.MessageBox
{
    /// <summary>
    /// A popup asking the user to confirm an action (e.g. a deletion). Confirming runs the action; if it fails,
    /// the error popup shows it under the given error code.
    /// </summary>
    public class ConfirmationDialogPanel : PopupFloatingPanelSerializedProperty
    {
        private Func<Task> _onConfirm;
        private ErrorCode _errorCode;

        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.CONFIRMATION_DIALOG_PANEL;

        public string Title { get; private set; }
        public string Message { get; private set; }
        public bool IsConfirming { get; private set; }

        /// <summary>
        /// Resets IsConfirming and replaces any earlier callback, so the same panel can be reopened
        /// for a new request.
        /// </summary>
        public void SetValuesAndOpen(string title, string message, Func<Task> onConfirm, ErrorCode errorCode)
        {
            Title = title;
            Message = message;
            _onConfirm = onConfirm;
            _errorCode = errorCode;
            IsConfirming = false;
            OpenFloatingPanel();
            RaiseOnValueChanged();
        }

        /// <summary>
        /// This is async void, so the caller cannot await it. Failures are therefore caught here
        /// and shown in the error popup under the stored code.
        /// </summary>
        public async void Confirm()
        {
            // A second click while the callback runs does nothing. So does a click after the
            // callback has finished, since it is cleared then.
            if (IsConfirming || _onConfirm == null)
            {
                return;
            }
            IsConfirming = true;
            RaiseOnValueChanged();
            try
            {
                await _onConfirm();
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(_errorCode, e, this);
            }
            finally
            {
                IsConfirming = false;
                // The callback is dropped after one run, whether it succeeded or failed, so it
                // cannot run twice.
                _onConfirm = null;
                CloseFloatingPanel();
                RaiseOnValueChanged();
            }
        }

        public void Cancel()
        {
            // Cancel is ignored during a confirmation, so the panel stays open until the callback
            // settles.
            if (IsConfirming)
            {
                return;
            }
            _onConfirm = null;
            CloseFloatingPanel();
        }
    }
}
