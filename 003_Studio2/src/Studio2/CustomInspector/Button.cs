/*
 * Declares an empty marker attribute whose meaning comes from code reading it.
 */
using System;
namespace Studio2.CustomInspector
{
    public class ButtonAttribute : Attribute
    {
    }
}
