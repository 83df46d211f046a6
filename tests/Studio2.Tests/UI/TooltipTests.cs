using Assets.Studio2.Scripts.UI.Tooltip;
using Assets.Studio2.Scripts.Views.HelpAndSupportView.KeyboardShortcuts;
using Studio2.Scripts.Managers.ShortcutsManager;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Studio2.Tests.UI
{
    [Collection("UI")]
    public class TooltipTests
    {
        // C3: hovering an element shows its tooltip after the delay (wrapped text, shortcut keys, at the pointer);
        // leaving it hides the tooltip after the hide delay.
        [Fact]
        public void HoverShowsWrappedTextAndShortcutKeysThenLeavingHidesIt()
        {
            var ui = UnityHost.NewInactive("UI");
            UnityHost.NewInactive("Shortcuts", ui.transform).AddComponent<ShortcutsManager>().gameObject.SetActive(true);
            UnityHost.NewInactive("Tooltips", ui.transform).AddComponent<TooltipsManager>().gameObject.SetActive(true);

            var panelObject = UnityHost.NewInactive("TooltipPanel", ui.transform);
            panelObject.AddComponent<RectTransform>();
            var panel = panelObject.AddComponent<TooltipPopupPanel>();
            var keyPrefab = UnityHost.NewInactive("KeyPrefab");
            new GameObject("Label").transform.SetParent(keyPrefab.transform, false);
            keyPrefab.transform.GetChild(0).gameObject.AddComponent<TextMeshProUGUI>();
            var keys = UnityHost.NewInactive("Keys", panelObject.transform).AddComponent<ShortcutKeysManager>();
            UnityHost.SetField(keys, "keyPrefab", keyPrefab);
            keys.gameObject.SetActive(true);
            UnityHost.SetField(panel, "shortcutKeysInstancer", keys);
            panelObject.SetActive(true);

            var button = UnityHost.NewInactive("RecordButton", ui.transform);
            var invoker = button.AddComponent<TooltipInvokerWithText>();
            UnityHost.SetField(invoker, "tooltipText", "Start recording a new clip of every live actor in the scene right now");
            UnityHost.SetField(invoker, "keyboardActionName", "undo");
            button.SetActive(true);
            ui.SetActive(true);
            UnityPlayerLoop.RunFrame(0.02f);

            Input.mousePosition = new Vector3(300, 200, 0);
            invoker.OnPointerEnter(new PointerEventData(null));
            UnityPlayerLoop.RunFrame(0.2f);
            Assert.False(panel.IsVisible);
            UnityPlayerLoop.RunFrame(0.4f);
            UnityPlayerLoop.RunFrame(0.02f);

            Assert.True(panel.IsVisible);
            Assert.True(invoker.TooltipIsOn);
            Assert.Equal("Start recording a new clip of every live actor in\nthe scene right now", panel.TooltipText);
            Assert.True(panel.ShowKeyboardShortcuts);
            Assert.Equal(new[] { "Ctrl", "Z" }, new[] { keys.transform.GetChild(0).name, keys.transform.GetChild(1).name });
            Assert.Equal(new Vector3(300, 200, 0), panelObject.transform.position);

            invoker.OnPointerExit(new PointerEventData(null));
            UnityPlayerLoop.RunFrame(0.3f);
            UnityPlayerLoop.RunFrame(0.02f);
            Assert.False(panel.IsVisible);
            Assert.Null(panel.TooltipText);
            Assert.False(panel.ShowKeyboardShortcuts);

            Object.DestroyImmediate(ui);
            Object.DestroyImmediate(keyPrefab);
        }
    }
}
