/*
 * Highlight levels for drag-and-drop, and a flag set of draggable object types.
 */
namespace Assets.Studio2.Scripts.UI.DragAndDrop
{
    public enum HighlighterState
    {
        HIDDEN = 0,
        SEMI = 1,
        FULL = 2
    }
    
    /// <summary>
    /// Each type is one bit, so types combine: ENTITY | CLIP is 33, and NONE means no bits.
    /// </summary>
    [System.Flags]
    public enum DragAndDropObjectType
    {
        NONE = 0,
        
        ENTITY = 1,
        INPUT_DEVICE_BODY = 2,
        INPUT_DEVICE_HAND_LEFT = 4,
        INPUT_DEVICE_FACE = 8,
        INPUT_DEVICE_HAND_RIGHT = 16,

        CLIP = 32,
        
        CHARACTER = 64,
    }
}
