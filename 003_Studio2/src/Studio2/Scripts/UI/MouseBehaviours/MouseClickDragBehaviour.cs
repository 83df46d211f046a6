using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Studio2.Scripts.UI.MouseBehaviours
{
    /// <summary>
    /// A script to get Mouse Events emitted from MouseDown , PointerUp and DragEvents on imageAreas.
    ///  This will be useful in subsequent libPanel UI implementation to get initial and referred drag positions.
    /// </summary>
    public class MouseClickDragBehaviour
        : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        /// <summary>
        /// Fires an event when mouse pointer down
        /// </summary>
        public event EventHandler<PointerEventData> onPointerDown;

        /// <summary>
        /// Fires an event when mouse pointer up
        /// </summary>
        public event EventHandler<PointerEventData> onPointerUp;
        
        /// <summary>
        /// Fires an event when drag started
        /// </summary>
        public event EventHandler<PointerEventData> onDragStarted;

        /// <summary>
        /// Fires an event when drag 
        /// </summary>
        public event EventHandler<PointerEventData> onDrag;

        /// <summary>
        /// Fires an event when drag ended
        /// </summary>
        public event EventHandler<PointerEventData> onDragEnded;

        /// <inheritdoc cref="IPointerDownHandler.OnPointerDown"/>
        public void OnPointerDown(PointerEventData eventData)
        {
            onPointerDown?.Invoke(this, eventData);
        }

        /// <inheritdoc cref="IBeginDragHandler.OnBeginDrag"/>
        public void OnBeginDrag(PointerEventData eventData)
        {
            onDragStarted?.Invoke(this, eventData);
        }

        /// <inheritdoc cref="IDragHandler.OnDrag"/>
        public void OnDrag(PointerEventData eventData)
        {
            onDrag?.Invoke(this, eventData);
        }

        /// <inheritdoc cref="IEndDragHandler.OnEndDrag"/>
        public void OnEndDrag(PointerEventData eventData)
        {
            onDragEnded?.Invoke(this, eventData);
        }

        /// <inheritdoc cref="IPointerUpHandler.OnPointerUp"/>
        public void OnPointerUp(PointerEventData eventData)
        {
            onPointerUp?.Invoke(this, eventData);
        }
    }
}
