using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.UI;
using Studio2.Scripts.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Studio2.Tests.UI
{
    [Collection("UI")]
    public class LayoutAndMouseTests
    {
        // C6: dragging a panel's right resize handle widens the panel within its limits; hovering the handle shows
        // the horizontal resize cursor, and it goes back to default when the drag ends off the handle.
        [Fact]
        public void DraggingTheResizeHandleResizesThePanelAndSetsTheCursor()
        {
            var panel = UnityHost.NewInactive("LeftPanel");
            var rect = panel.AddComponent<RectTransform>();
            rect.sizeDelta = new Vector2(300, 600);
            var handler = panel.AddComponent<PanelDragResizeHandler>();
            handler.handlePosition = HandlePosition.RIGHT;
            UnityHost.SetField(handler, "maxSize", 400f);
            var handleObject = UnityHost.NewInactive("RightHandle", panel.transform);
            var handle = handleObject.AddComponent<PanelDragResizeHandleBehaviour>();
            handleObject.SetActive(true);
            panel.SetActive(true);
            UnityPlayerLoop.RunFrame(0.02f);

            handle.OnPointerEnter(new PointerEventData(null));
            Assert.Equal(MouseCursorState.RESIZE_HORIZONTAL, StudioMouseCursorManager.CurrentState);

            handle.OnPointerDown(new PointerEventData(null) { position = new Vector2(300, 100) });
            handle.OnDrag(new PointerEventData(null) { position = new Vector2(350, 120) });
            Assert.Equal(350f, rect.sizeDelta.x);
            Assert.Equal(600f, rect.sizeDelta.y);

            handle.OnPointerExit(new PointerEventData(null));
            Assert.Equal(MouseCursorState.RESIZE_HORIZONTAL, StudioMouseCursorManager.CurrentState);
            handle.OnDrag(new PointerEventData(null) { position = new Vector2(900, 120) });
            Assert.Equal(400f, rect.sizeDelta.x);
            handle.OnPointerUp(new PointerEventData(null) { position = new Vector2(900, 120) });
            Assert.False(handler.isDragging);
            Assert.Equal(MouseCursorState.DEFAULT, StudioMouseCursorManager.CurrentState);

            Object.DestroyImmediate(panel);
        }
    }
}
