using UnityEngine;

/// <summary>
/// Shortcuts for Unity objects.
/// </summary>
public static class UnityHelper
{
    public static RectTransform GetRectTransform(this GameObject gameObject)
    {
        return gameObject.transform as RectTransform;
    }

    public static RectTransform GetRectTransform(this Component component)
    {
        return component.transform as RectTransform;
    }

    /// <summary>The first component of type T on this object or a parent, active or not.</summary>
    public static T GetComponentInParentInactive<T>(this Transform transform) where T : class
    {
        for (var current = transform; current != null; current = current.parent)
        {
            var component = current.GetComponent<T>();
            if (component != null)
            {
                return component;
            }
        }
        return null;
    }
}
