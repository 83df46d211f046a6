/*
 * Defines the gizmo's coordinate space and its tool modes, with each member carrying a Description
 * text.
 */
namespace Studio2.Scripts.Controllers.TransformGizmo
{
    public enum TransformControllerSpace
    {
        [System.ComponentModel.Description("Local")]
        Local,
        /// <summary>
        /// World carries the Description text Global, so member name and text differ.
        /// </summary>
        [System.ComponentModel.Description("Global")]
        World
    }

    public enum TransformControllerState
    {
        [System.ComponentModel.Description("Select")]
        Select,
        [System.ComponentModel.Description("Position")]
        Position,
        [System.ComponentModel.Description("Rotate")]
        Rotate,
        [System.ComponentModel.Description("Scale")]
        Scale,
        [System.ComponentModel.Description("Freeform")]
        FreeForm
    }
}
