using System;
using System.Collections.Generic;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.UI.Elements;
using UnityEngine;
using ILogger = Serilog.ILogger;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Jalvorix.Smartsuit.Studio
{
    /// <summary>
    /// A panel that floats over the studio (popups, dropdowns, tooltips, windows). Each panel of a scene registers
    /// itself under its <see cref="Identity"/> when it wakes, so that any code can reach it with <see cref="Get{T}"/>.
    /// A panel starts closed; opening and closing show or hide its container and call the open/close hooks.
    /// </summary>
    public abstract class FloatingPanel : InjectableMonoBehaviour
    {
        /// <summary>
        /// Static, so one registry serves every loaded scene. A panel that wakes later under the
        /// same identity replaces the earlier one.
        /// </summary>
        private static readonly Dictionary<FloatingPanelIdentity, FloatingPanel> s_panels = new Dictionary<FloatingPanelIdentity, FloatingPanel>();
        private static readonly Dictionary<GenericPopups, FloatingPanel> s_genericPopups = new Dictionary<GenericPopups, FloatingPanel>();
        private static readonly ILogger s_logger = Logger.GetLogger<FloatingPanel>();

        [SerializeField] [Tooltip("What is shown and hidden; the panel's own GameObject when empty")]
        protected GameObject panelContainer;

        [SerializeField] [Tooltip("Which generic popup this panel shows, when its identity is GENERIC_POPUP")]
        private GenericPopups genericPopup;

        public abstract FloatingPanelIdentity Identity { get; }

        /// <summary>A blocking panel keeps the user from the rest of the UI while it is open.</summary>
        public virtual bool IsBlocking => false;

        /// <summary>
        /// Null while neither Convert method has been called, and IsBlocking decides then.
        /// </summary>
        private bool? _isBlockingSwitched;

        /// <summary>The transform of what is shown and hidden.</summary>
        protected Transform PanelTransform => (panelContainer != null ? panelContainer : gameObject).transform;

        /// <summary>Lets the user reach the rest of the UI while this (blocking) panel stays open, e.g. to look at the scene.</summary>
        protected void ConvertToNonBlocking() => _isBlockingSwitched = false;

        /// <summary>Makes the panel block the rest of the UI again.</summary>
        protected void ConvertToBlocking() => _isBlockingSwitched = true;

        public bool IsVisible { get; private set; }

        public event EventHandler onPanelOpen;
        public event EventHandler onPanelClose;

        /// <summary>Raised with any panel that is opening, before its own open hook: the program hands it what it shows.</summary>
        public static event EventHandler onAnyPanelOpening;

        /// <summary>True while a blocking panel is open.</summary>
        public static bool IsBlockingPanelOpen
        {
            get
            {
                foreach (var panel in s_panels.Values)
                {
                    // Destroyed panels compare equal to null in Unity and are skipped.
                    if (panel != null && panel.IsVisible && (panel._isBlockingSwitched ?? panel.IsBlocking))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public static T Get<T>(FloatingPanelIdentity identity) where T : FloatingPanel
        {
            if (s_panels.TryGetValue(identity, out var panel) && panel != null)
            {
                // Also null when the panel is not of type T.
                return panel as T;
            }
            s_logger.Warning("No floating panel {Identity} in the scene", identity);
            return null;
        }

        public static void Open(FloatingPanelIdentity identity)
        {
            Get<FloatingPanel>(identity)?.OpenFloatingPanel();
        }

        public static void OpenGenericPopup(GenericPopups popup)
        {
            if (s_genericPopups.TryGetValue(popup, out var panel) && panel != null)
            {
                panel.OpenFloatingPanel();
                return;
            }
            s_logger.Warning("No generic popup {Popup} in the scene", popup);
        }

        protected override void Awake()
        {
            base.Awake();
            s_panels[Identity] = this;
            if (Identity == FloatingPanelIdentity.GENERIC_POPUP)
            {
                s_genericPopups[genericPopup] = this;
            }
            // Panels start hidden whatever the scene saved. IsVisible is still false here, so no
            // close hook runs.
            ShowContainer(false);
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDestroy()
        {
            // Removed only if still registered as this panel, so destroying a replaced panel
            // leaves its successor registered.
            if (s_panels.TryGetValue(Identity, out var panel) && panel == this)
            {
                s_panels.Remove(Identity);
            }
            if (Identity == FloatingPanelIdentity.GENERIC_POPUP && s_genericPopups.TryGetValue(genericPopup, out var popup) && popup == this)
            {
                s_genericPopups.Remove(genericPopup);
            }
        }

        public void OpenFloatingPanel()
        {
            SetPanelVisibility(true);
        }

        public void CloseFloatingPanel()
        {
            SetPanelVisibility(false);
        }

        public void SetPanelVisibility(bool isVisible)
        {
            // Opening an open panel or closing a closed one raises nothing.
            if (IsVisible == isVisible)
            {
                return;
            }
            // State and container change before the hooks, so handlers see the panel already
            // visible or hidden.
            IsVisible = isVisible;
            ShowContainer(isVisible);
            if (isVisible)
            {
                // Raised before OnPanelOpen, so the program fills the panel before its own hook
                // and the onPanelOpen listeners run.
                onAnyPanelOpening?.Invoke(this, EventArgs.Empty);
                OnPanelOpen();
            }
            else
            {
                OnPanelClose();
            }
        }

        protected virtual void OnPanelOpen()
        {
            onPanelOpen?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnPanelClose()
        {
            onPanelClose?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Moves the panel so that its rectangle lies inside the screen.
        /// </summary>
        public void ConstrainInScreen()
        {
            if (!(transform is RectTransform rectTransform))
            {
                return;
            }
            // Size on screen: the rect size times the accumulated scale.
            var size = Vector2.Scale(rectTransform.rect.size, rectTransform.lossyScale);
            var pivot = rectTransform.pivot;
            var position = rectTransform.position;
            // Example: width 200, pivot 0.5 on a 1920 px screen keeps x between 100 and 1820.
            var minX = size.x * pivot.x;
            var minY = size.y * pivot.y;
            var maxX = Screen.width - size.x * (1 - pivot.x);
            var maxY = Screen.height - size.y * (1 - pivot.y);
            // Max keeps the range valid when the panel is larger than the screen; it is then held
            // at the left or bottom edge.
            position.x = Mathf.Clamp(position.x, minX, Mathf.Max(minX, maxX));
            position.y = Mathf.Clamp(position.y, minY, Mathf.Max(minY, maxY));
            rectTransform.position = position;
        }

        private void ShowContainer(bool isVisible)
        {
            var container = panelContainer != null ? panelContainer : gameObject;
            if (container == gameObject)
            {
                // Deactivating its own GameObject would also stop this component. A CanvasGroup
                // instead makes it invisible and lets clicks pass through.
                var canvasGroup = GetComponent<CanvasGroup>();
                if (canvasGroup == null)
                {
                    canvasGroup = gameObject.AddComponent<CanvasGroup>();
                }
                canvasGroup.alpha = isVisible ? 1f : 0f;
                canvasGroup.interactable = isVisible;
                canvasGroup.blocksRaycasts = isVisible;
                return;
            }
            container.SetActive(isVisible);
        }
    }
}
