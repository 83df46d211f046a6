/*
 * Small enums for handle edge, placement order and width or height axis; Placement values step by
 * 10, and Direction is internal to this assembly.
 */
using UnityEngine;

namespace Assets.Studio2.Scripts.UI
{
    public enum HandlePosition
    {
        TOP,
        BOTTOM,
        LEFT,
        RIGHT,
    }

    public enum Placement
    {
        FIRST = 10,
        LAST = 20,
        CUSTOM = 30
    }

    internal enum Direction
    {
        WIDTH = 0,
        HEIGHT = 1
    }
}
