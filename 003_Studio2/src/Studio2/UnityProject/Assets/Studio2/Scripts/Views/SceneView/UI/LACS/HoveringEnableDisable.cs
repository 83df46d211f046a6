/*
 * Shows a set of objects while the pointer is over this UI element, and hides them again on
 * pointer exit or click. The objects start hidden.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS
{
    public class HoveringEnableDisable : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler, IPointerExitHandler
    {
        [Header("Objects to enable/Disable on Hover")]
        public GameObject[] hoveringObjects;

        private void Start()
        {
            SetActiveHoveringObjects(false);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
                SetActiveHoveringObjects(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            SetActiveHoveringObjects(false);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            SetActiveHoveringObjects(false);
        }

        public void SetEnabled(bool enabled)
        {
            this.enabled = enabled;
            // The objects are set to the opposite of enabled. SetEnabled(false) shows them, and
            // SetEnabled(true) hides them until the pointer next enters.
            SetActiveHoveringObjects(!enabled);
        }

        public void SetActiveHoveringObjects(bool active)
        {
            // Every array element must be assigned; a null entry throws before the remaining
            // objects are updated.
            foreach (var obj in hoveringObjects)
            {
                obj.SetActive(active);
            }
        }
    }
}
