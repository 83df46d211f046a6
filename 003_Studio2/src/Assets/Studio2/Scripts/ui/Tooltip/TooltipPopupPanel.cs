/*
 * Floating panel that holds the tooltip's current text, image and shortcut display. Its setters
 * store a value and then call RaiseOnValueChanged so that observers can refresh. Text is wrapped
 * to lines of at most 50 characters before it is stored. Closing clears the text and image, and
 * HidePanel clears the shortcut list, so old content does not carry into the next tooltip.
 */
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Views.HelpAndSupportView.KeyboardShortcuts;
using Jalvorix.Smartsuit.Studio;
using Serilog;
using Studio2.Scripts.Managers.ShortcutsManager;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using Studio2.Scripts.Utilities;
using UnityEngine;

namespace Assets.Studio2.Scripts.UI.Tooltip
{
    public class TooltipPopupPanel : FloatingPanelSerializedProperty
    {
        private const int            MAX_LINE_LENGTH_CHARS = 50;

        [SerializeField] private ShortcutKeysManager shortcutKeysInstancer;

        public override FloatingPanelIdentity Identity          => FloatingPanelIdentity.TOOLTIP_PANEL;

        public string                TooltipText { get; private set; }
        public Sprite                TooltipImage { get; private set; }

        private Serilog.ILogger      _logger;
        private bool                 _showKeyboardShortcuts                  = true;

        /// <summary>
        /// True only when the shortcut list has entries and showing has not been turned off.
        /// </summary>
        public bool                  ShowKeyboardShortcuts                   => !shortcutKeysInstancer.IsEmpty() && _showKeyboardShortcuts;

        public bool                  HasImage                                => TooltipImage != null;

        /// <summary>
        /// False when the text is blank and no shortcut is shown, even if an image is set.
        /// </summary>
        public bool                  HasTextOrShortcut                       => !string.IsNullOrWhiteSpace(TooltipText) || ShowKeyboardShortcuts;

        protected override void Awake()
        {
            base.Awake();
            // The logger is keyed to FloatingPanel, not to this subclass.
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<FloatingPanel>().WithUnityContext(this);
        }

        protected override void OnPanelClose()
        {
            base.OnPanelClose();

            TooltipText = null;
            TooltipImage = null;

            RaiseOnValueChanged();
        }

        public void SetTooltipPosition(Vector2 position)
        {
            transform.position = position;
        }

        public void SetTooltipText(string text)
        {
            TooltipText = UiUtilities.StringToMultiLine(text, MAX_LINE_LENGTH_CHARS);

            RaiseOnValueChanged();
        }

        public void SetTooltipImage(Sprite image)
        {
            TooltipImage = image;

            RaiseOnValueChanged();
        }

        public void SetShowTooltipShortcuts(bool showShortcuts)
        {
            _showKeyboardShortcuts = showShortcuts;

            RaiseOnValueChanged();
        }

        /// <summary>
        /// If the action name has no shortcut, a warning is logged and the previously set shortcut
        /// list stays in place; listeners are notified in both cases.
        /// </summary>
        public void SetTooltipShortcut(string shortcutName)
        {
            ShortcutCombination shortcut = ShortcutsManager.instance.GetShortcutByActionName(shortcutName);

            if (shortcut != null)
            {
                shortcutKeysInstancer.SetShortcutsList(shortcut.GetInputCombinationList());
            }
            else
            {
                _logger.Warning("No shortcut found with name " + shortcutName);
            }

            RaiseOnValueChanged();
        }

        public void ShowPanel()
        {
            SetPanelVisibility(true);
        }

        public void HidePanel()
        {
            // Hiding also clears the shortcut list, which OnPanelClose here does not clear.
            SetPanelVisibility(false);

            shortcutKeysInstancer.ClearShortcutsList();
        }
    }
}
