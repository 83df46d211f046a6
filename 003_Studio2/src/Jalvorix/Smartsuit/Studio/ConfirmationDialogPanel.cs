using System;
using System.Threading.Tasks;
using Studio2.Scripts.UI.MessageBox;
using TMPro;
using UnityEngine;

namespace Jalvorix.Smartsuit.Studio
{
    /// <summary>
    /// "Are you sure?" popup: a title, a message, and an action run only when the user confirms; a failing action is shown with its error code.
    /// </summary>
    public class ConfirmationDialogPanel : PopupFloatingPanelSerializedProperty
    {
        [SerializeField] private TMP_Text _titleText;
        [SerializeField] private TMP_Text _messageText;

        private Func<Task> _onConfirm;
        private ErrorCode _errorCode;

        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.CONFIRMATION_DIALOG_PANEL;

        public string Title => _titleText.text;
        public string Message => _messageText.text;

        public void SetValuesAndOpen(string title, string message, Func<Task> onConfirm, ErrorCode errorCode)
        {
            _titleText.text = title;
            _messageText.text = message;
            _onConfirm = onConfirm;
            _errorCode = errorCode;
            OpenFloatingPanel();
        }

        /// <summary>The confirm button.</summary>
        public async Task Confirm()
        {
            Func<Task> onConfirm = _onConfirm;
            _onConfirm = null;
            CloseFloatingPanel();
            if (onConfirm == null)
                return;
            try
            {
                await onConfirm();
            }
            catch (Exception ex)
            {
                ErrorPopupPanel.ShowMessage(_errorCode, ex, transform);
            }
        }

        /// <summary>The cancel button (or closing the popup).</summary>
        public void Cancel()
        {
            _onConfirm = null;
            CloseFloatingPanel();
        }
    }
}
