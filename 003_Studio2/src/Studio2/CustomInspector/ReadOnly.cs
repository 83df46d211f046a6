/*
 * Declares an empty Unity PropertyAttribute marker that carries no data of its own.
 */
using UnityEngine;
namespace Studio2.CustomInspector
{
    public class ReadOnlyAttribute : PropertyAttribute
    {
    }
}
