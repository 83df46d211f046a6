using UnityEngine.EventSystems;

namespace Studio2.Scripts.Views.ContextMenuView
{
    /// <summary>
    /// A context menu that opens on a right click of its element.
    /// </summary>
    public class RightClickContextMenu : ContextMenuBehaviour
    {
        protected override PointerEventData.InputButton OpeningButton => PointerEventData.InputButton.Right;
    }
}
