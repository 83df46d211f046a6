/*
 * Turns a child handle object into the drag input for the PanelDragResizeHandler found on a
 * parent, and sets the mouse cursor while the handle is hovered. Awake forwards the base class
 * pointer-down, drag and pointer-up callbacks to the handler and listens for its drag-end event,
 * and OnDestroy removes the same subscriptions. Enter and exit change the cursor only when the
 * handler reports no drag. When a drag ends, the cursor resets only if the pointer has already
 * left the handle.
 */
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.UI;
using Studio2.Scripts.UI.MouseBehaviours;
using UnityEngine.EventSystems;

namespace Studio2.Scripts.UI
{
	public class PanelDragResizeHandleBehaviour : MouseClickDragBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		private Assets.Studio2.Scripts.UI.PanelDragResizeHandler handler;

		private bool hoverEnter;
		
		private void Awake()
		{
			handler = GetComponentInParent<Assets.Studio2.Scripts.UI.PanelDragResizeHandler>();
			onPointerDown += handler.OnDragBegin;
			onDrag += handler.OnDrag;
			onPointerUp += handler.OnDragEnd;
			
			handler.onDragEnd += OnDragEnd;
		}

		private void Update()
		{
			// Keeps the handle as the last child so Unity UI draws it above its siblings and
			// raycasts reach it first.
			if (transform.GetSiblingIndex() != transform.parent.childCount - 1)
			{
				transform.SetAsLastSibling();
			}
		}

		private void OnDestroy()
		{
			onPointerDown -= handler.OnDragBegin;
			onDrag -= handler.OnDrag;
			onPointerUp -= handler.OnDragEnd;
			
			handler.onDragEnd -= OnDragEnd;
		}

        public void OnPointerEnter(PointerEventData eventData)
        {
            hoverEnter = true;
            if (!handler.isDragging)
            {
                StudioMouseCursorManager.SetCursorState(GetMouseCursor());
            }
		}

        public void OnPointerExit(PointerEventData eventData)
        {
	        hoverEnter = false;
            if (!handler.isDragging)
            {
                StudioMouseCursorManager.SetCursorState(MouseCursorState.DEFAULT);
            }
		}

        /// <summary>
        /// Covers a drag that ended outside the handle, because the exit event was ignored while
        /// dragging.
        /// </summary>
        public void OnDragEnd(object e, float sizeExpanded)
        {
            if (!hoverEnter)
            {
                StudioMouseCursorManager.SetCursorState(MouseCursorState.DEFAULT);
            }
        }

        private MouseCursorState GetMouseCursor()
        {
            // Top and bottom handles get the vertical resize cursor, left and right get the
            // horizontal one, and any other position gets the default cursor.
            switch (handler.handlePosition)
            {
                // If the handle is UP or DOWN, it should expand or reduce height only
                case HandlePosition.TOP:
                case HandlePosition.BOTTOM:
	                return MouseCursorState.RESIZE_VERTICAL;

                // If the handle is LEFT or RIGHT, it should expand or reduce width only
                case HandlePosition.LEFT:
                case HandlePosition.RIGHT:
	                return MouseCursorState.RESIZE_HORIZONTAL;

                default:
	                return MouseCursorState.DEFAULT;
            }
        }
    }
}
