/*
 * Resizes a RectTransform along one axis during a drag; the drag methods take a sender and pointer
 * data, so another component forwards its drag events here. Begin records the pointer and the
 * size, each move recomputes the size from those start values, and end reports the net growth.
 */
using System;
using Studio.Scripts.Jalvorix.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Studio2.Scripts.UI
{
    /// <summary>
    /// Resizes the panel it sits on while one of its handles is dragged: the side given by <see cref="handlePosition"/>
    /// follows the pointer, within the minimum and maximum size. When the drag ends, <see cref="onDragEnd"/> tells
    /// by how much the panel grew (negative when it shrank).
    /// </summary>
    public class PanelDragResizeHandler : MonoBehaviour
    {
        public HandlePosition handlePosition = HandlePosition.RIGHT;
        [SerializeField] private RectTransform target;
        [SerializeField] private float minSize = 100f;
        [SerializeField] private float maxSize = 2000f;

        public bool isDragging { get; private set; }

        public event EventHandler<float> onDragEnd;

        private Vector2 _dragStartPosition;
        private float _startSize;

        private RectTransform Target => target != null ? target : transform as RectTransform;

        private bool IsHorizontal => handlePosition == HandlePosition.LEFT || handlePosition == HandlePosition.RIGHT;

        public void OnDragBegin(object sender, PointerEventData eventData)
        {
            isDragging = true;
            _dragStartPosition = eventData.position;
            _startSize = CurrentSize();
        }

        public void OnDrag(object sender, PointerEventData eventData)
        {
            if (!isDragging)
            {
                return;
            }
            var scale = UIScaler.instance != null ? UIScaler.instance.GetScaleFactor() : 1f;
            // The pointer delta in screen pixels is divided by the UIScaler factor, using 1 when
            // there is no scaler or the factor is not positive; for example, a 100-pixel move at
            // factor 2 becomes 50.
            var delta = (eventData.position - _dragStartPosition) / (scale > 0f ? scale : 1f);
            float grow;
            // Left and bottom handles grow the panel as the pointer moves toward negative x or y,
            // hence the sign flip; every position other than the three named uses the bottom rule.
            switch (handlePosition)
            {
                case HandlePosition.RIGHT: grow = delta.x; break;
                case HandlePosition.LEFT: grow = -delta.x; break;
                case HandlePosition.TOP: grow = delta.y; break;
                default: grow = -delta.y; break;
            }
            // Sizing from the start size instead of step by step means dragging past maxSize and
            // back lands exactly where the pointer is.
            SetSize(Mathf.Clamp(_startSize + grow, minSize, maxSize));
        }

        public void OnDragEnd(object sender, PointerEventData eventData)
        {
            if (!isDragging)
            {
                return;
            }
            isDragging = false;
            // Reports the clamped net change, not the raw pointer distance.
            onDragEnd?.Invoke(this, CurrentSize() - _startSize);
        }

        private float CurrentSize()
        {
            return IsHorizontal ? Target.sizeDelta.x : Target.sizeDelta.y;
        }

        private void SetSize(float size)
        {
            var sizeDelta = Target.sizeDelta;
            if (IsHorizontal)
            {
                sizeDelta.x = size;
            }
            else
            {
                sizeDelta.y = size;
            }
            Target.sizeDelta = sizeDelta;
        }
    }
}
