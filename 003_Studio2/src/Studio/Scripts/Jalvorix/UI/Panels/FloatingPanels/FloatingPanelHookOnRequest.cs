using System;
using System.Collections.Generic;
using Jalvorix.Smartsuit.Studio;
using UnityEngine;

namespace Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels
{
    /// <summary>
    /// Opens a floating panel next to the element it sits on, on request (a click, a hover). While the panel is open
    /// for this hook, the hook reports it with <see cref="onPanelOpened"/>, and with <see cref="onPanelClosed"/> once
    /// the panel closes, whoever closed it.
    /// </summary>
    public class FloatingPanelHookOnRequest : MonoBehaviour
    {
        [SerializeField] private FloatingPanelIdentity panelIdentity;
        [SerializeField] private Vector3 panelOffset;

        public event EventHandler<FloatingPanel> onPanelOpened;
        public event EventHandler<FloatingPanel> onPanelClosed;

        private static readonly Dictionary<FloatingPanel, FloatingPanelHookOnRequest> s_owners = new Dictionary<FloatingPanel, FloatingPanelHookOnRequest>();

        private FloatingPanel _controlledPanel;

        /// <summary>Takes the panel over: moves it to this element and opens it.</summary>
        public void GrabControl()
        {
            var panel = FloatingPanel.Get<FloatingPanel>(panelIdentity);
            if (panel == null)
            {
                return;
            }
            if (_controlledPanel != panel)
            {
                ReleaseControl();
                if (s_owners.TryGetValue(panel, out var previousOwner) && previousOwner != null)
                {
                    previousOwner.ReleaseControl();
                }
                s_owners[panel] = this;
                _controlledPanel = panel;
                _controlledPanel.onPanelClose += ControlledPanel_onPanelClose;
            }
            panel.transform.position = transform.position + panelOffset;
            panel.ConstrainInScreen();
            panel.OpenFloatingPanel();
            onPanelOpened?.Invoke(this, panel);
        }

        /// <summary>Closes the panel if this hook opened it.</summary>
        public void ClosePanel()
        {
            if (_controlledPanel != null)
            {
                _controlledPanel.CloseFloatingPanel();
            }
        }

        private void OnDestroy()
        {
            ReleaseControl();
        }

        private void ControlledPanel_onPanelClose(object sender, EventArgs e)
        {
            var panel = _controlledPanel;
            ReleaseControl();
            onPanelClosed?.Invoke(this, panel);
        }

        private void ReleaseControl()
        {
            if (_controlledPanel != null)
            {
                _controlledPanel.onPanelClose -= ControlledPanel_onPanelClose;
                s_owners.Remove(_controlledPanel);
                _controlledPanel = null;
            }
        }
    }
}
