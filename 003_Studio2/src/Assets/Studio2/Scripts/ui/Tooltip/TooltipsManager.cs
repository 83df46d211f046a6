/*
 * Static entry point for tooltips: invokers call static members, which forward to the single
 * instance stored in Awake and from there to the shared TooltipPopupPanel. The manager remembers
 * which invoker showed the current tooltip and ignores updates or hides from any other invoker.
 * This way a late hide from an element the pointer has left cannot close a tooltip that another
 * element has just opened. An instance must have run Awake before any static member is called,
 * since each one reads s_instance.
 */
using Assets.Studio2.Scripts.Utilities;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.UI.Tooltip
{
    public class TooltipsManager : MonoBehaviour
    {
        public const  float          DEFAULT_SHOW_TOOLTIP_DELAY = .5f;
        public const  float          DEFAULT_HIDE_TOOLTIP_DELAY = .25f;

        [SerializeField] private float showDelay                = DEFAULT_SHOW_TOOLTIP_DELAY;
        [SerializeField] private float hideDelay                = DEFAULT_HIDE_TOOLTIP_DELAY;

        [SerializeField] private bool  followMouseOnHover;

        /// <summary>
        /// Each Awake sets this, so if several managers exist, the last one to wake is used.
        /// </summary>
        private static TooltipsManager s_instance;

        private TooltipPopupPanel    _mPanel;
        /// <summary>
        /// Looked up on first use and again whenever the cached reference is null, which in Unity
        /// includes a destroyed panel.
        /// </summary>
        private TooltipPopupPanel    _panel
        {
            get
            {
                if (_mPanel == null)
                {
                    _mPanel = FloatingPanel.Get<TooltipPopupPanel>(FloatingPanelIdentity.TOOLTIP_PANEL);
                }

                return _mPanel;
            }
        }

        /// <summary>
        /// Owner of the visible tooltip, or null after it is hidden; the guards below compare
        /// against it by reference.
        /// </summary>
        private TooltipInvokerBase   _currentInvoker;


        private void Awake()
        {
            s_instance = this;
        }


        public static float          ShowDelay                                                      => s_instance.showDelay;

        public static float          HideDelay                                                      => s_instance.hideDelay;

        public static bool           FollowMouseOnHover                                             => s_instance.followMouseOnHover;


        public static void SetTooltipPosition(Vector2 position)
        {
            s_instance.SetTooltipPanelPosition(position);
        }

        /// <summary>
        /// Always returns true; the panel is shown with whatever content it already holds.
        /// </summary>
        public static bool ShowTooltip(TooltipInvokerBase invoker)
        {
            s_instance.ShowTooltipPanel(invoker);

            return true;
        }

        public static void ShowTooltip(
            TooltipInvokerBase invoker, string text, Sprite image, string shortcutName, bool showShortcurts
        )
        {
            s_instance.ShowTooltipPanelAsync(invoker, text, image, shortcutName, showShortcurts);
        }

        public static void HideTooltip(TooltipInvokerBase invoker)
        {
            s_instance.HideTooltipPanel(invoker);
        }

        public static void SetTooltipText(TooltipInvokerBase invoker, string text)
        {
            s_instance.SetTooltipPanelText(invoker, text);
        }

        public static void SetTooltipShortcut(TooltipInvokerBase invoker, string shortcutName)
        {
            s_instance.SetTooltipPanelShortcut(invoker, shortcutName);
        }

        public static void SetTooltipImage(TooltipInvokerBase invoker, Sprite image)
        {
            s_instance.SetTooltipPanelImage(invoker, image);
        }

        public static void ShowTooltipShortcuts(TooltipInvokerBase invoker, bool isShown)
        {
            s_instance.ShowKeyboardShortcuts(invoker, isShown);
        }

        private void SetTooltipPanelPosition(Vector2 tooltipPosition)
        {
            // The position is set before ConstrainInScreen, so the constraint acts on the new
            // position.
            _panel.SetTooltipPosition(tooltipPosition);

            _panel.ConstrainInScreen();
        }

        private void ShowTooltipPanel(TooltipInvokerBase invoker)
        {
            _currentInvoker = invoker;

            _panel.ShowPanel();
        }

        /// <summary>
        /// Blank text and a null image are not passed on, so the panel keeps its current values for
        /// them; the shortcut flag is always set, and the shortcut only when a name is given.
        /// </summary>
        private void ShowTooltipPanelAsync(
            TooltipInvokerBase invoker,
            string text = null,
            Sprite image = null,
            string shortcutName = null,
            bool showShortcurts = true)
        {
            _currentInvoker = invoker;

            if (!string.IsNullOrWhiteSpace(text))
            {
                _panel.SetTooltipText(text);
            }

            if (image != null)
            {
                _panel.SetTooltipImage(image);
            }

            _panel.SetShowTooltipShortcuts(showShortcurts);

            if (!string.IsNullOrWhiteSpace(shortcutName))
            {
                _panel.SetTooltipShortcut(shortcutName);
            }

            ShowTooltipPanel(invoker);
        }

        private void SetTooltipPanelText(TooltipInvokerBase invoker, string text)
        {
            // Example: A shows, then B shows and becomes current; a text change from A is dropped.
            if (_currentInvoker != invoker)
            {
                return;
            }

            _panel.SetTooltipText(text);
        }

        private void SetTooltipPanelShortcut(TooltipInvokerBase invoker, string shortcutName)
        {
            if (_currentInvoker != invoker)
            {
                return;
            }

            _panel.SetTooltipShortcut(shortcutName);
        }

        private void SetTooltipPanelImage(TooltipInvokerBase invoker, Sprite image)
        {
            if (_currentInvoker != invoker)
            {
                return;
            }

            _panel.SetTooltipImage(image);
        }

        private void HideTooltipPanel(TooltipInvokerBase invoker)
        {
            if (_currentInvoker != invoker)
            {
                return;
            }

            if (_panel != null)
            {
                _panel.HidePanel();
            }

            // After a hide, further updates from the same invoker are ignored until it shows
            // again.
            _currentInvoker = null;
        }

        private void ShowKeyboardShortcuts(TooltipInvokerBase invoker, bool isShown)
        {
            // The same ownership rule as the other setters applies: only the invoker that showed
            // the tooltip can toggle its shortcuts.
            if (_currentInvoker != invoker) return;

            _panel.SetShowTooltipShortcuts(isShown);
        }
    }
}
