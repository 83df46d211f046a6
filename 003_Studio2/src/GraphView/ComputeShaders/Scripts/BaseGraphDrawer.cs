/*
 * Base for UI drawers that paint a graph from a brush into a texture shown by a RawImage, with
 * subclasses supplying RefreshPainting and resize handling. Changes to the brush, index, zoom
 * range, graph settings or size either repaint at once or set shouldRefresh. Update repaints
 * whenever that flag is set or the brush's RefreshID no longer matches brushIDDraw. Awake
 * subscribes to graph-settings changes and OnDestroy unsubscribes, so overrides of either must
 * call the base. The same brush also answers tooltip queries for the column under the mouse.
 */
using Assets.Studio2.Scripts.Utilities;
using Studio.Scripts.Jalvorix.UI;
using Studio2.Scripts.Models.Sources.Graph;
using Studio2.Scripts.Models.Sources.Graph.GraphSettings;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;
using Studio2.Scripts.Views.GraphView.ComputeShaders;
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.Views.GraphView.ComputeShaders
{
    public abstract class BaseGraphDrawer : StudioUIBehavior, IThreadOwner
    {
        [Tooltip("If this is true then the drawing will use the zoom factor of the timeline to display the appropriate part")]
        [SerializeField] protected bool isZoomable;
        [SerializeField] protected RawImage rawImage;
       
        protected RenderTexture texture;
        /// <summary>
        /// RefreshID of the brush at the last draw, compared in NeedsRedraw.
        /// </summary>
        protected uint brushIDDraw;
        protected bool isTimeChangeEventHooked;
        protected IGraphSettings graphSettings => StudioUIManager.config.graphSettings;
        protected IUIScaler uiScaler => UIScaler.instance;

        public IRelativeBrush brush { get; private set; }
        
        public float horizontalZoomStart { get; private set; }
        public bool isAlive { get; protected set; } = true;
        public uint index { get; private set; }
        
        public delegate float TooltipDelegate(float value);
        
        public BaseGraphDrawer.TooltipDelegate tooltipFunction;
        protected float inputTooltipScale = 1.0f;
        public float horizontalZoomEnd { get; private set; } = 1.0f;

        protected bool hasDrawnThisFrame;
        protected bool shouldRefresh = true;
        
        GameObject IThreadOwner.gameObject => gameObject;

        protected virtual void Awake()
        {
            rawImage = GetComponent<RawImage>();
            graphSettings.onValueChanged += OnGraphSettingsValuesChanged;
        }

        private void Update()
        {
            // Cleared at the start of every frame, before any repaint this frame.
            hasDrawnThisFrame = false;
            
            if (NeedsRedraw())
            {
                shouldRefresh = true;
                RefreshPainting();
            }
        }
        
        protected virtual void OnDestroy()
        {
            graphSettings.onValueChanged -= OnGraphSettingsValuesChanged;
        }

        protected abstract override void OnResizeMyTransform(Rect prevSize, Rect currSize);

        public void SetBrush(IRelativeBrush newBrush)
        {
            brush = newBrush;
            // Reset to 0 so that, unless the new brush reports a RefreshID of 0, NeedsRedraw
            // returns true on the next Update.
            brushIDDraw = 0;
            RefreshPainting();
        }

        public void SetIndex(uint newIndex)
        {
            var shouldRepaint = index != newIndex;
            
            index = newIndex;
            if (shouldRepaint)
            {
                RefreshPainting();
            }
        }

        public void SetHorizontalZoomStart(float value)
        {
            // Ignored when the drawer is not zoomable, which leaves the default 0 to 1 range;
            // otherwise it only flags a refresh, so the repaint happens in the next Update rather
            // than here.
            if (isZoomable && horizontalZoomStart != value)
            {
                horizontalZoomStart = value;
                shouldRefresh = true;
            }
        }

        public void SetHorizontalZoomEnd(float value)
        {
            if (isZoomable && horizontalZoomEnd != value)
            {
                horizontalZoomEnd = value;
                shouldRefresh = true;
            }
        }
        
        protected void OnGraphSettingsValuesChanged(object sender, EventArgs e)
        {
            shouldRefresh = true;
        }

        protected override void OnLateResizeMyTransform(Rect prevSize, Rect currSize)
        {
            shouldRefresh = true;
            RefreshPainting();
        }

        public abstract void RefreshPainting();

        protected bool NeedsRedraw()
        {
            // True when the brush's content changed since brushIDDraw was recorded, or when a
            // refresh was requested; with no brush only the flag counts.
            return (brush != null && brushIDDraw != brush.RefreshID()) || shouldRefresh;
        }

        public void SetNeedsRefresh()
        {
            shouldRefresh = true;
        }

        protected bool ReadyToPaint()
        {
            return brush != null && texture != null;
        }

        public string GetTooltip()
        {
            // Samples the brush column for this drawer's index at the mouse x fraction times
            // inputTooltipScale. For example, scale 1 with the mouse halfway across gives position
            // 0.5, and a height of 3.14159 is shown as "3.14".
            if (tooltipFunction != null)
            {
                return tooltipFunction.Invoke(
                    brush.GetColumnHeight(index, inputTooltipScale * GetMouseXPercentage())).ToString("0.00");
            }

            return brush.GetColumnHeight(index, inputTooltipScale * GetMouseXPercentage()).ToString("0.00");
        }

        public bool Alive()
        {
            return isAlive;
        }
    }
}
