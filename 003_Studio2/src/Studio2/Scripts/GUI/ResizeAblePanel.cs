/*
 * Lets the user resize a target RectTransform by dragging this selectable handle along its right
 * edge, its bottom edge or both. OnBeginDrag records the mouse position and panel size. Each
 * OnDrag turns the total mouse offset since then into a size change, can lock it to the aspect
 * ratio taken at Start, clamps it and writes sizeDelta. Hover and drag flags drive the resize
 * cursor in LateUpdate, and the start and end UnityEvents bracket each drag.
 */
using Studio.Scripts.Jalvorix.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Jalvorix.Smartsuit.Studio
{
public class ResizeAblePanel : Selectable, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    UnityEvent _onStartResize = new UnityEvent();
    [SerializeField]
    UnityEvent _onEndResize = new UnityEvent();
    [SerializeField]
    bool _resizeRight;
    [SerializeField]
    bool _resizeBottom;
    [SerializeField]
    RectTransform _panel;
    [SerializeField]
    Vector2 _minSize = Vector2.zero;
    [SerializeField]
    Vector2 _maxSize = new Vector2(10000, 10000);

    /// <summary>
    /// _dragging keeps the cursor set after the pointer leaves the handle mid-drag, since
    /// LateUpdate checks either flag.
    /// </summary>
    bool _hovering;
    bool _dragging;
    Vector2 _startDragPosition;
    Vector2 _startDragSize;
    [SerializeField]
    bool _maintainAspect;
    float _widthHeightAspect = 1;
    Vector2 _originalSize;
    void Start()
    {
        base.Start();
        // Taken once from the panel's rect, so later resizing doesn't change the locked ratio.
        _widthHeightAspect = _panel.rect.width / _panel.rect.height;
        _originalSize = _panel.sizeDelta;
    }

    public void ResetToOriginalSize()
    {
        _panel.sizeDelta = _originalSize;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        _startDragPosition = Input.mousePosition;
        _startDragSize = _panel.sizeDelta;
        _dragging = true;
        _onStartResize.Invoke();
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        _dragging = false;
        _onEndResize.Invoke();
    }

    void LateUpdate()
    {
        if (_hovering || _dragging)
        {
            UpdateCursor();
        }
    }

    /// <summary>
    /// Unity calls Reset when the component is added in the editor; these colors keep the handle
    /// invisible until it is hovered or pressed.
    /// </summary>
    protected void Reset()
    {
        colors = new ColorBlock()
        {
            normalColor = new Color(1, 1, 1, 0f),
            disabledColor = new Color(1, 1, 1, 0f),
            highlightedColor = Color.white,
            pressedColor = new Color(1, 1, 1, .66f),
            colorMultiplier = 1f,
            fadeDuration = 0.1f,
        };
    }

    public void OnDrag(PointerEventData eventData)
    {
        Vector2 changedSize = Vector2.zero;
        // Measured from the drag start, not from the last event, so the result is the start size
        // plus the total offset and doesn't drift between events.
        Vector2 differenceFromStart = (Vector2)Input.mousePosition - _startDragPosition;
        // Converts screen pixels to canvas units: at scale 2, a 30 px move becomes 15.
        differenceFromStart /= UIScaler.instance.scaleFactor.Value;
        if (_resizeRight)
        {
            changedSize += new Vector2(differenceFromStart.x, 0);
        }
        if (_resizeBottom)
        {
            // Screen y grows upward, so dragging down gives a negative y and a taller panel.
            changedSize += new Vector2(0, -differenceFromStart.y);
        }
        if (_maintainAspect)
        {
            // The larger change sets the other: aspect 2 and change (20, 4) becomes (20, 10). With
            // only _resizeRight set, y is 0, so height follows width.
            if (Mathf.Abs(changedSize.x) > Mathf.Abs(changedSize.y))
            {
                changedSize.y = changedSize.x / _widthHeightAspect;
            }
            else
            {
                changedSize.x = changedSize.y * _widthHeightAspect;
            }
        }
        if (changedSize == Vector2.zero)
        {
            return;
        }
        Vector2 newSize = _startDragSize + changedSize;
        newSize.x = Mathf.Clamp(newSize.x, _minSize.x, _maxSize.x);
        newSize.y = Mathf.Clamp(newSize.y, _minSize.y, _maxSize.y);
        // sizeDelta is the size only when the anchors meet at one point; with stretched anchors
        // these values are offsets.
        _panel.sizeDelta = newSize;
    }

    void UpdateCursor()
    {
        if (_resizeBottom && _resizeRight)
        {
            MouseManager.I.SetDiagonalTopBottomGrab();
        }
        else if (_resizeBottom)
        {
            MouseManager.I.SetVerticalGrab();
        }
        else if (_resizeRight)
        {
            MouseManager.I.SetHorizontalGrab();
        }
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
        _hovering = true;
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        _hovering = false;
    }
}
}
