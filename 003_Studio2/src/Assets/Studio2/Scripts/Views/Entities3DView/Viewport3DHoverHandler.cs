using Assets.Studio2.Scripts.UI.DragAndDrop;
using Assets.Studio2.Scripts.Views.SceneView.SceneOutliner;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Studio2.Scripts.Views.Entities3DView
{
    /// <summary>
    /// On the scene view's 3D viewport image: tells whether the pointer is over the 3D view
    /// (<see cref="StudioUIManagerConfig.isHovering3DViewport"/>), so that its entities take clicks and hovers only there;
    /// an outliner row released over it goes to the hovered actor.
    /// </summary>
    public class Viewport3DHoverHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IDropHandler
    {
        public void OnPointerEnter(PointerEventData eventData)
        {
            StudioUIManager.config.isHovering3DViewport.Value = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            StudioUIManager.config.isHovering3DViewport.Value = false;
        }

        public void OnDrop(PointerEventData eventData)
        {
            DragAndDropSenderInitializationArgs payload = eventData.pointerDrag?.GetComponent<SceneOutlinerEntry>()?.DragPayload;
            if (payload != null && StudioUIManager.config.hoveredActor.Value is { } actor && EntityVisualizer.Instance.TryGetVisualizedEntity(actor, out var visual))
                visual.GetComponent<DragAndDropReceiver3D>().ReceiveDrop(payload);
        }
    }
}
