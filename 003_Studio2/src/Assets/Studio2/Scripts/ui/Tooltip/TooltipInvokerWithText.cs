/*
 * Holds the text, image and shortcut name for one tooltip and asks TooltipsManager to show it.
 * Awake keeps the inspector text and image, so passing null to the setters restores them. Each
 * setter stores its value and pushes it to the manager only while this tooltip is on screen;
 * otherwise the stored value is used at the next RequestShowTooltip.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.UI.Tooltip
{
    [System.Serializable]
    public class TooltipInvokerWithText : TooltipInvokerBase
    {
        [SerializeField] private float               showDelayOverride = .5f;
        [SerializeField] private float               hideDelayOverride = .25f;

        [SerializeField] private string              tooltipText;
        [SerializeField] private string              keyboardActionName;
        [SerializeField] private bool                showOnlyIfInteractable;
        [SerializeField] private bool                useCustomDelays;

        [SerializeField] private Sprite              _tooltipImage;

        /// <summary>
        /// True when there is non-blank text or an image; whitespace-only text with no image counts
        /// as empty.
        /// </summary>
        private bool                 _hasContent => !string.IsNullOrWhiteSpace(tooltipText) || _tooltipImage != null;

        private string               _originalText;
        private Sprite               _originalImage;
        private Selectable           _selectableComponent;

        private bool                 _showShortcuts = true;

        protected override void Awake()
        {
            base.Awake();
            _originalText = tooltipText;
            _originalImage = _tooltipImage;

            // Searches this object and its parents, so the interactable check can follow a parent
            // button.
            var selectable = GetComponentInParent<Selectable>();

            if (selectable != null)
            {
                _selectableComponent = selectable;
            }

            // Without useCustomDelays, the delays set up by the base class stay as they are.
            if (useCustomDelays)
            {
                ShowDelay = showDelayOverride;
                HideDelay = hideDelayOverride;
            }
        }

        public void SetTooltipInvokerText(string text)
        {
            tooltipText = text ?? _originalText;

            if (TooltipIsOn)
            {
                TooltipsManager.SetTooltipText(this, tooltipText);
            }
        }

        public void SetTooltipInvokerImage(Sprite image)
        {
            _tooltipImage = image != null ? image : _originalImage;

            if (TooltipIsOn)
            {
                TooltipsManager.SetTooltipImage(this, _tooltipImage);
            }
        }

        public void SetKeyboardActionName(string actionName)
        {
            keyboardActionName = actionName;

            if (TooltipIsOn)
            {
                TooltipsManager.SetTooltipShortcut(this, keyboardActionName);
            }
        }

        public void SetTooltipShortcutsShown(bool isShown)
        {
            // Shortcuts show only if an action name is set; a blank name forces false whatever
            // isShown is.
            _showShortcuts = !string.IsNullOrWhiteSpace(keyboardActionName) && isShown;

            if (TooltipIsOn)
            {
                TooltipsManager.ShowTooltipShortcuts(this, _showShortcuts);
            }
        }

        protected override bool RequestShowTooltip()
        {
            if (!_hasContent) return false;

            // When no Selectable was found, the check is skipped and the tooltip shows.
            if (showOnlyIfInteractable && _selectableComponent != null && !_selectableComponent.IsInteractable()) return false;

            TooltipsManager.ShowTooltip(this, tooltipText, _tooltipImage, keyboardActionName, _showShortcuts);

            return true;
        }
    }
}
