/*
 * Sets the container's height to fit the children of childrenParent, capped at maxChildrenToShow,
 * plus extraHeight. With the defaults (3 visible, 32 each) and extraHeight 8, five children give
 * 104 and two children give 72. It recalculates on Awake, on OnEnable, on request, or after the
 * current frame ends.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DynamicParentHeightManager : MonoBehaviour
{
    [Header("Max children to show from scroller")]
    public int maxChildrenToShow = 3;

    [Header("Height of the child")]
    public int childHeight = 32;

    [Header("References")]
    public RectTransform container;
    public RectTransform childrenParent;

    [Header("Extra custom Height")]
    public int extraHeight;

    /// <summary>
    /// Cached once and reused for every deferred update.
    /// </summary>
    readonly WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();
    private void Awake()
    {
        UpdateScrollerHeight();
    }

    private void OnEnable()
    {
        UpdateScrollerHeight();
    }

    /// <summary>
    /// Waiting for the end of the frame lets the count reflect children added or destroyed this
    /// frame, since Destroy takes effect at frame end.
    /// </summary>
    public void UpdateScrollerHeightAfterEndOfFrame()
    {
        StartCoroutine(UpdateScrollerHeightAfterEndOfFrameCoroutine());
    }

    private IEnumerator UpdateScrollerHeightAfterEndOfFrameCoroutine()
    {
        yield return waitForEndOfFrame;
        UpdateScrollerHeight();
    }

    public void UpdateScrollerHeight()
    {
        int childCount = childrenParent.childCount;

        int scrollerHeight;

        if (childCount > maxChildrenToShow)
        {
            scrollerHeight = maxChildrenToShow * childHeight + extraHeight;
        }
        else
        {
            scrollerHeight = childCount * childHeight + extraHeight;
        }

        container.sizeDelta = new Vector2(container.sizeDelta.x, scrollerHeight);
    }
}
