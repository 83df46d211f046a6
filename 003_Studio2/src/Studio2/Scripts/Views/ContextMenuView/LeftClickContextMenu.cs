using UnityEngine.EventSystems;

namespace Studio2.Scripts.Views.ContextMenuView
{
    /// <summary>
    /// A context menu that opens on a left click of its element.
    /// </summary>
    public class LeftClickContextMenu : ContextMenuBehaviour
    {
        protected override PointerEventData.InputButton OpeningButton => PointerEventData.InputButton.Left;
    }
}
