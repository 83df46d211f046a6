using UnityEngine;

namespace Studio2.Scripts.UI
{
    /// <summary>
    /// A UI binding: a member path on the nearest ISerializedProperty above it.
    /// </summary>
    public interface IPropertyBehaviour
    {
        /// <summary>
        /// Whether the path from GetPath resolves on the bound serialized property.
        /// </summary>
        bool IsPathValid();
        string GetPath();
        ISerializedProperty GetSerializedPropertyObject();
        GameObject GetReferenceObject();
        GameObject GetGameObject();
    }
}
