using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Studio2.Scripts.Views.Entities3DView
{
    /// <summary>
    /// On the scene view's 3D viewport image: tells whether the pointer is over the 3D view
    /// (<see cref="StudioUIManagerConfig.isHovering3DViewport"/>), so that its entities take clicks and hovers only there.
    /// </summary>
    public class Viewport3DHoverHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public void OnPointerEnter(PointerEventData eventData)
        {
            StudioUIManager.config.isHovering3DViewport.Value = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            StudioUIManager.config.isHovering3DViewport.Value = false;
        }
    }
}
