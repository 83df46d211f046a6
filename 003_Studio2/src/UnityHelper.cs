using UnityEngine;

/// <summary>
/// Shortcuts for Unity objects.
/// </summary>
public static class UnityHelper
{
    public static RectTransform GetRectTransform(GameObject gameObject)
    {
        return gameObject.transform as RectTransform;
    }

    public static RectTransform GetRectTransform(Component component)
    {
        return component.transform as RectTransform;
    }
}
