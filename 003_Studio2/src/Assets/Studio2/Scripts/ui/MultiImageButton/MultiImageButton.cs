/*
 * Makes one Button drive the colors of many Graphic components, with colors taken from a theme
 * rather than fixed values. UpdateColors resolves the serialized StudioColorBlock tags through
 * colorTheme into concrete ColorBlock fields: one set for the normal state and, when the button is
 * toggleable, one set for the on state. Selectable calls DoStateTransition whenever the selection
 * state changes; it picks the set that matches isOn and hands it to ApplyColors, which cross-fades
 * each graphic. UpdateColors must run before any transition, because transitions read only the
 * resolved fields. The same transition also sets the alpha of a sibling CanvasGroup and enables or
 * disables a sibling HoveringEnableDisable.
 */
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS;
using Studio2.Scripts.UI.ColorManagement;
using Studio2.Scripts.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.UI.MultiImageButton
{
    public class MultiImageButton : Button
    {
        /// <summary>
        /// ApplyColors fades each entry and skips null entries.
        /// </summary>
        [SerializeField] private Graphic[]                          graphics                    = new Graphic[0];

        /// <summary>
        /// Theme tags for each graphic, matched to graphics by index when useSeparateColorBlocks is
        /// set.
        /// </summary>
        [SerializeField] private StudioColorBlock[]                 graphicColors               = new StudioColorBlock[0];
        [SerializeField] private StudioColorBlock                   singleColorGraphics         = new StudioColorBlock();

        [SerializeField] private ColorTheme                         colorTheme;

        /// <summary>
        /// Resolved colors that UpdateColors writes and transitions read; its length follows
        /// graphicColors, not graphics.
        /// </summary>
        [SerializeField] private ColorBlock[]                       actualGraphicColors         = new ColorBlock[0];

        /// <summary>
        /// Chooses between one shared block for all graphics and one block per graphic index; it
        /// also decides which fields UpdateColors fills.
        /// </summary>
        [SerializeField] private bool                               useSeparateColorBlocks;
        [SerializeField] private ColorBlock                         actualSingleGraphicColors;

        [SerializeField] private bool                               isToggleable;
        /// <summary>
        /// Read only when isToggleable is set; SetToggleState changes it at runtime.
        /// </summary>
        [SerializeField] private bool                               isOn;

        [SerializeField] private StudioColorBlock[]                 graphicColorsOnState        = new StudioColorBlock[0];
        [SerializeField] private StudioColorBlock                   singleColorGraphicsOnState  = new StudioColorBlock();

        [SerializeField] private ColorBlock[]                       actualGraphicColorsOnState  = new ColorBlock[0];
        [SerializeField] private ColorBlock                         actualSingleGraphicColorsOnState;

        private CanvasGroup                         canvasGroup;
        private HoveringEnableDisable               hoveringEnableDisable;

        protected override void Awake()
        {
            base.Awake();

            // Navigation is off, so keyboard or gamepad movement never lands on this button.
            navigation = new Navigation
            {
                mode = UnityEngine.UI.Navigation.Mode.None
            };

            // Both components are optional; transitions check them for null and skip them when
            // absent.
            TryGetComponent(out canvasGroup);
            TryGetComponent(out hoveringEnableDisable);
        }

        /// <summary>
        /// base.DoStateTransition is not called, so the Button's own Transition setting has no
        /// visible effect here.
        /// </summary>
        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            if (isToggleable && isOn)
            {
                ApplyColors(state, instant, actualSingleGraphicColorsOnState, actualGraphicColorsOnState);
            }
            else
            {
                ApplyColors(state, instant, actualSingleGraphicColors, actualGraphicColors);
            }

            // Only Disabled counts as non-interactable; Pressed, Highlighted and Selected all
            // count as interactable.
            var isInteractable = state != SelectionState.Disabled;

            if (canvasGroup != null)
            {
                canvasGroup.alpha = UiUtilities.GetInteractableAlpha(isInteractable);
            }

            if (hoveringEnableDisable != null)
            {
                // For a toggleable button, hover stays off while the button is on. For example,
                // toggleable, on and interactable gives false, while off and interactable gives
                // true.
                var hoverEnabledCondition = isToggleable ? isInteractable && !isOn : isInteractable;

                hoveringEnableDisable.SetEnabled(hoverEnabledCondition);
            }
        }

        protected void ApplyColors(
            SelectionState state,
            bool instant,
            ColorBlock singleColorBlock,
            ColorBlock[] multipleColorBlocks)
        {
            if (useSeparateColorBlocks == false)
            {
                var targetColor = GetTargetColor(state, singleColorBlock);

                foreach (var graphic in graphics)
                {
                    if (graphic != null)
                    {
                        // Fade time comes from the inherited colors block, or is zero when
                        // instant; the last two arguments ignore time scale and include alpha.
                        graphic.CrossFadeColor(targetColor, instant ? 0f : colors.fadeDuration, true, true);
                    }
                }
            }
            else
            {
                for (var i = 0; i < graphics.Length; i++)
                {
                    // A graphic with no matching block gets a default ColorBlock, whose colors are
                    // all (0,0,0,0). With three graphics and two blocks, graphics[2] fades to
                    // transparent black.
                    var multipleColorBlock = multipleColorBlocks.Length < i + 1
                        ? new ColorBlock()
                        : multipleColorBlocks[i];

                    var targetColor = GetTargetColor(state, multipleColorBlock);

                    graphics[i]?.CrossFadeColor(targetColor, instant ? 0f : colors.fadeDuration, true, true);
                }
            }
        }

        /// <summary>
        /// Maps a selection state to the matching color of the block; any state outside the five
        /// known ones yields magenta.
        /// </summary>
        private Color GetTargetColor(SelectionState state, ColorBlock colorBlock)
        {
            switch (state)
            {
                case SelectionState.Normal:          return colorBlock.normalColor;
                case SelectionState.Highlighted:     return colorBlock.highlightedColor;
                case SelectionState.Pressed:         return colorBlock.pressedColor;
                case SelectionState.Selected:        return colorBlock.selectedColor;
                case SelectionState.Disabled:        return colorBlock.disabledColor;
                default:
                    return Color.magenta;
            }
        }

        /// <summary>
        /// Resolves the normal set first, then the on-state set only for toggleable buttons; the
        /// new colors appear at the next state transition, not immediately.
        /// </summary>
        public void UpdateColors()
        {
            UpdateColors(singleColorGraphics, ref actualSingleGraphicColors, graphicColors, ref actualGraphicColors);

            if (isToggleable)
            {
                UpdateColors
                    (singleColorGraphicsOnState, ref actualSingleGraphicColorsOnState, graphicColorsOnState, ref actualGraphicColorsOnState);
            }
        }

        /// <summary>
        /// Fills either the per-graphic array or the single block, never both, depending on
        /// useSeparateColorBlocks; the ref parameters let one routine fill either the normal or the
        /// on-state fields.
        /// </summary>
        private void UpdateColors(StudioColorBlock singleColor, ref ColorBlock actualSingleColor, StudioColorBlock[] multiColors, ref ColorBlock[] actualMultiColors)
        {
            if (useSeparateColorBlocks)
            {
                // The array is replaced on each call, so its length always matches the tag array,
                // even when that has fewer entries than graphics.
                actualMultiColors = new ColorBlock[multiColors.Length];

                for (var i = 0; i < multiColors.Length; i++)
                {
                    actualMultiColors[i].normalColor        = colorTheme.GetUIColor(multiColors[i].normalColorTag);
                    actualMultiColors[i].highlightedColor   = colorTheme.GetUIColor(multiColors[i].highligtedColorTag);
                    actualMultiColors[i].pressedColor       = colorTheme.GetUIColor(multiColors[i].pressedColorTag);
                    actualMultiColors[i].selectedColor      = colorTheme.GetUIColor(multiColors[i].selectedColorTag);
                    actualMultiColors[i].disabledColor      = colorTheme.GetUIColor(multiColors[i].disabledColorTag);

                    actualMultiColors[i].fadeDuration       = multiColors[i].fadeDuration;
                    actualMultiColors[i].colorMultiplier    = multiColors[i].colorMultiplier;
                }

                return;
            }

            actualSingleColor.normalColor        = colorTheme.GetUIColor(singleColor.normalColorTag);
            actualSingleColor.highlightedColor   = colorTheme.GetUIColor(singleColor.highligtedColorTag);
            actualSingleColor.pressedColor       = colorTheme.GetUIColor(singleColor.pressedColorTag);
            actualSingleColor.selectedColor      = colorTheme.GetUIColor(singleColor.selectedColorTag);
            actualSingleColor.disabledColor      = colorTheme.GetUIColor(singleColor.disabledColorTag);
            
            actualSingleColor.fadeDuration       = singleColor.fadeDuration;
            actualSingleColor.colorMultiplier    = singleColor.colorMultiplier;
        }

        /// <summary>
        /// Stores the flag and reapplies the current state at once with no fade, so the on or off
        /// colors and the hover setting switch immediately.
        /// </summary>
        public void SetToggleState(bool isOn)
        {
            this.isOn = isOn;

            DoStateTransition(currentSelectionState, true);
        }
    }
}
