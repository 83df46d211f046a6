using System.Collections.Generic;
using System.Linq;
using Assets.Studio2.Scripts.Models.Sources;
using Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown;
using Entities.Abstractions.Generics;
using Jalvorix.Smartsuit.Studio;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.FilteredEventLists.Rules;
using Studio2.Scripts.Managers.ShortcutsManager;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using Studio2.Scripts.Models.Sources.ContextMenu;
using Studio2.Scripts.Views.ContextMenuView;
using Assets.Studio2.Scripts.UI.Tooltip;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Studio2.Tests.UI
{
    [Collection("UI")]
    public class ControlRulesTests
    {
        [Fact]
        public void ShortcutFiresOnlyWithItsModifiersAndStopsAfterUnsubscribe()
        {
            var go = new GameObject("Shortcuts");
            var shortcuts = go.AddComponent<ShortcutsManager>();
            var undos = 0;
            var tokens = new List<ShortcutSubscriptionToken> { shortcuts.SubscribeToKeyboardShortcut("undo", () => undos++) };
            UnityPlayerLoop.RunFrame(0.02f);

            // Z alone must not fire undo, because the shortcut needs its modifier.
            Input.PressKey(KeyCode.Z);
            UnityPlayerLoop.RunFrame(0.02f);
            Input.ReleaseKey(KeyCode.Z);
            Assert.Equal(0, undos);

            // Right Control counts as the modifier for the shortcut.
            Input.PressKey(KeyCode.RightControl);
            Input.PressKey(KeyCode.Z);
            UnityPlayerLoop.RunFrame(0.02f);
            Input.ReleaseKey(KeyCode.Z);
            Assert.Equal(1, undos);

            // Unsubscribing also empties the token list that was passed in.
            shortcuts.UnsubscribeFrom(tokens);
            Input.PressKey(KeyCode.Z);
            UnityPlayerLoop.RunFrame(0.02f);
            Input.ReleaseKey(KeyCode.Z);
            // Control is released last, so the third press still had the modifier held, and only
            // the unsubscribe kept undo from firing.
            Input.ReleaseKey(KeyCode.RightControl);
            Assert.Equal(1, undos);
            Assert.Empty(tokens);

            Object.DestroyImmediate(go);
        }

        [Fact]
        public void HookOpensItsPanelAndHearsItCloseWhoeverClosesIt()
        {
            var panelObject = UnityHost.NewInactive("TooltipPanel");
            var panel = panelObject.AddComponent<TooltipPopupPanel>();
            panelObject.SetActive(true);
            var hookObject = UnityHost.NewInactive("SensorHook");
            var hook = hookObject.AddComponent<FloatingPanelHookOnRequest>();
            UnityHost.SetField(hook, "panelIdentity", FloatingPanelIdentity.TOOLTIP_PANEL);
            hookObject.SetActive(true);
            var opened = 0;
            var closed = 0;
            hook.onPanelOpened += (_, p) => opened += p == panel ? 1 : 0;
            hook.onPanelClosed += (_, p) => closed += p == panel ? 1 : 0;

            // An active panel registers itself under its identity. Once destroyed, Get returns
            // null.
            Assert.Same(panel, FloatingPanel.Get<TooltipPopupPanel>(FloatingPanelIdentity.TOOLTIP_PANEL));
            Assert.False(panel.IsVisible);
            hook.GrabControl();
            Assert.True(panel.IsVisible);
            // Opening the tooltip panel does not count as a blocking panel.
            Assert.False(FloatingPanel.IsBlockingPanelOpen);
            // The panel closes itself first, and the hook still hears it. The hook's own close
            // afterwards must not count a second time.
            panel.CloseFloatingPanel();
            hook.ClosePanel();
            Assert.Equal((1, 1), (opened, closed));

            Object.DestroyImmediate(hookObject);
            Object.DestroyImmediate(panelObject);
            Assert.Null(FloatingPanel.Get<TooltipPopupPanel>(FloatingPanelIdentity.TOOLTIP_PANEL));
        }

        [Fact]
        public void DropdownAsksItsOwnerForOptionsAndReportsTheLockedOneWithoutSelectingIt()
        {
            var go = new GameObject("FormatDropdown");
            var dropdown = go.AddComponent<GenericDropdownField>();
            var options = new EventList<GenericDropdownOption> { new GenericDropdownOption("FBX"), new GenericDropdownOption("glTF", null, true, null) };
            // The options are supplied only when opening is requested, with FBX as the current
            // choice.
            dropdown.onDropdownOpenRequest += (_, _) => dropdown.InitializeDropdown(options, "FBX");
            GenericDropdownOption picked = null;
            dropdown.onDropdownOptionSelected += (_, option) => picked = option;

            dropdown.OnPointerClick(new PointerEventData(null));
            Assert.True(dropdown.IsOpen);
            // Choosing the locked glTF option is reported through onDropdownOptionSelected, but
            // FBX stays selected and the list closes.
            dropdown.SelectOption(options[1]);

            Assert.Same(options[1], picked);
            Assert.Equal("FBX", dropdown.SelectedOption.Name);
            Assert.False(dropdown.IsOpen);
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void RightClickMenuIsFilledOnOpenAndSkipsEntriesThatCannotBeClicked()
        {
            var go = new GameObject("SceneEntry");
            var menu = go.AddComponent<RightClickContextMenu>();
            var renames = 0;
            menu.onContextMenuOpen += (_, _) =>
            {
                // This entry is created unclickable. Clicking it must neither run its action
                // (which would add 100) nor close the menu.
                menu.AddMenuItem(new ContextMenuItem("Delete scene", () => renames += 100, false));
                menu.AddDividerLine();
                menu.AddMenuItem(new ContextMenuItem("Rename scene", () => renames++));
            };

            // A left click must not open the menu. Only a right click fills and opens it.
            menu.OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });
            Assert.False(menu.IsOpen);
            menu.OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Right });
            Assert.Equal(new[] { "Delete scene", "", "Rename scene" }, menu.MenuItems.Select(x => x.Name));

            menu.ClickMenuItem(menu.MenuItems[0]);
            Assert.True(menu.IsOpen);
            menu.ClickMenuItem(menu.MenuItems[2]);
            Assert.False(menu.IsOpen);
            Assert.Equal(1, renames);
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void MaxInstancedRuleLimitsOnlyWhileApplied()
        {
            var rule = new MaxInstancedStringElements();
            // The blank " " is filtered out. With the maximum applied at 2 this leaves a and b,
            // and without it a, b and c.
            var tags = new object[] { "a", " ", "b", "c" };
            rule.UpdateMaxRangeValue(2);
            Assert.Equal(new object[] { "a", "b" }, rule.LimitList(rule.SortList(rule.FilterList(tags))).ToArray());
            rule.SetApplyMaxRange(false);
            Assert.Equal(new object[] { "a", "b", "c" }, rule.LimitList(rule.SortList(rule.FilterList(tags))).ToArray());
        }
    }
}
