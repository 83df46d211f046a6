using Assets.Studio2.Scripts.UI.Tooltip;
using Assets.Studio2.Scripts.Views.HelpAndSupportView.KeyboardShortcuts;
using Studio2.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Studio2.Tests.UI
{
    [Collection("UI")]
    public class DataBindingTests
    {
        // C4: a Toggle bound by path to a panel's public member follows it after the panel raises OnValueChanged.
        [Fact]
        public void BoundToggleFollowsItsPropertyAfterRaiseOnValueChanged()
        {
            var root = UnityHost.NewInactive("TooltipPanel");
            var panel = root.AddComponent<TooltipPopupPanel>();
            var keys = UnityHost.NewInactive("Keys", root.transform).AddComponent<ShortcutKeysManager>();
            keys.gameObject.SetActive(true);
            UnityHost.SetField(panel, "shortcutKeysInstancer", keys);

            var toggleObject = UnityHost.NewInactive("HasTextToggle", root.transform);
            var binding = toggleObject.AddComponent<UIPropertyBehaviourToggle>();
            binding.path = nameof(TooltipPopupPanel.HasTextOrShortcut);
            toggleObject.SetActive(true);
            var toggle = toggleObject.GetComponent<Toggle>();
            toggle.isOn = true;

            root.SetActive(true);
            UnityPlayerLoop.RunFrame(0.02f);
            Assert.Same(panel, binding.serializedPropertyObject);
            Assert.False(toggle.isOn);

            panel.SetTooltipText("Record a clip");
            UnityPlayerLoop.RunFrame(0.02f);
            Assert.True(toggle.isOn);

            panel.OpenFloatingPanel();
            panel.CloseFloatingPanel();
            UnityPlayerLoop.RunFrame(0.02f);
            Assert.False(toggle.isOn);

            Object.DestroyImmediate(root);
        }
    }
}
