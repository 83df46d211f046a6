using UnityEngine;

namespace Assets.Studio2.Scripts.Utilities
{
    /// <summary>
    /// A UI component told when its RectTransform changes size: <see cref="OnResizeMyTransform"/> at once and
    /// <see cref="OnLateResizeMyTransform"/> at the end of the frame, with the previous and the new rectangle.
    /// </summary>
    public abstract class StudioUIBehavior : MonoBehaviour
    {
        private Rect _lastRect;
        private Rect _rectBeforeLateResize;
        private bool _lateResizePending;

        protected abstract void OnResizeMyTransform(Rect prevSize, Rect currSize);

        protected virtual void OnLateResizeMyTransform(Rect prevSize, Rect currSize)
        {
        }

        protected virtual void OnRectTransformDimensionsChange()
        {
            if (!(transform is RectTransform rectTransform))
            {
                return;
            }
            var current = rectTransform.rect;
            if (current.Equals(_lastRect))
            {
                return;
            }
            var previous = _lastRect;
            _lastRect = current;
            if (!_lateResizePending)
            {
                _rectBeforeLateResize = previous;
                _lateResizePending = true;
            }
            OnResizeMyTransform(previous, current);
        }

        /// <summary>Where the mouse is across this element: 0 at its left edge, 1 at its right edge (screen-space canvas).</summary>
        protected float GetMouseXPercentage()
        {
            var corners = new Vector3[4];
            ((RectTransform)transform).GetWorldCorners(corners);
            return Mathf.InverseLerp(corners[0].x, corners[2].x, Input.mousePosition.x);
        }

        protected virtual void LateUpdate()
        {
            if (!_lateResizePending)
            {
                return;
            }
            _lateResizePending = false;
            OnLateResizeMyTransform(_rectBeforeLateResize, _lastRect);
        }
    }
}
