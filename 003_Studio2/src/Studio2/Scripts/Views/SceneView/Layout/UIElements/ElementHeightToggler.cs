/*
 * Switches a target RectTransform between named height variants. Start applies the starting
 * variant, and ToggleHeight steps to the next one, wrapping around. A collapsed variant hides the
 * target. Otherwise the target gets the variant's height, limited to its ScrollRect content height
 * when it has one, and this object's layout is rebuilt.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ElementHeightToggler : MonoBehaviour
{
    [SerializeField] private int startIndex = 1;
    [SerializeField] private List<HeightVariant> heightVariants;
    private int currentIndex;
    [SerializeField] private RectTransform targetRectTransform;

    private void Start()
    {
        // An out-of-range startIndex leaves currentIndex at 0. heightVariants must hold at least
        // one entry, because it is indexed right after.
        if (startIndex >= 0 && startIndex < heightVariants.Count)
            currentIndex = startIndex;

        SetHeight(heightVariants[currentIndex]);
    }

    public void ToggleHeight()
    {
        currentIndex++;
        // Wraps around: with three variants, index 2 goes back to 0.
        currentIndex %= heightVariants.Count;
        SetHeight(heightVariants[currentIndex]);
    }

    public void SetVariantHeight(string variantName, float height)
    {
        foreach (HeightVariant variant in heightVariants)
        {
            if (variant.name == variantName)
            {
                // HeightVariant is a class, so the stored entry changes; only the first name match
                // is updated. The new height takes effect at the next SetHeight, not now.
                variant.height = height;
                break;
            }
        }
    }

    private void SetHeight(HeightVariant variant)
    {

        if (variant.collapsed)
        {
            targetRectTransform.gameObject.SetActive(false);
        }
        else
        {
            Vector2 size = targetRectTransform.sizeDelta;
            size.y = variant.height;
            ScrollRect scrollRect = targetRectTransform.GetComponent<ScrollRect>();
            // Never taller than the scroll content. A 300 variant with 120 of content gives 120;
            // content height 0 or less is ignored.
            if (scrollRect != null && scrollRect.content.sizeDelta.y > 0)
            {
                size.y = UnityEngine.Mathf.Min(variant.height, scrollRect.content.sizeDelta.y);
            }
            targetRectTransform.sizeDelta = size;
            targetRectTransform.gameObject.SetActive(true);
        }
        // Rebuilds from this object's RectTransform, not the target, so siblings and parents under
        // it pick up the new size.
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
    }
}

/// <summary>
/// Serializable so the variant list can be edited in the inspector.
/// </summary>
[System.Serializable]
public class HeightVariant
{
    public string name;
    public float height;
    public bool collapsed;

    public HeightVariant(string name, float height, bool collapsed)
    {
        this.name = name;
        this.height = height;
        this.collapsed = collapsed;
    }
}
