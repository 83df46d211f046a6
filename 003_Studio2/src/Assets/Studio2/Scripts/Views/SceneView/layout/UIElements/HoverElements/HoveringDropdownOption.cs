/*
 * Gives a dropdown option hover feedback by activating the GameObjects of hoverTogglableImages
 * when the pointer enters. It deactivates them when the pointer has left the option and all its
 * children, or on press when resetOnClick is set. The pointer handlers and the public
 * HoverEnable/HoverDisable methods all go through SetHoverableImages, so they share one on/off
 * state.
 */
using Studio2.Scripts.Models;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HoveringDropdownOption : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
    [Header("EntryScript if applied")]
    [Tooltip("Leave null if not applied (type of SelectedListDataViewEntryWithProperty<string>)")]
    [SerializeField] private SelectedListDataViewEntryWithProperty<string> entryScript;

    [Header("Backround Hover Image")]
    [Tooltip("The gameobject that contains the hover image component")]
    [SerializeField] private Image[] hoverImage;

    [Tooltip("The gameobjects that contains the hover image component to be toggled")]
    [SerializeField] private Image[] hoverTogglableImages;

    [Tooltip("Multiple Texts inside the button")]
    [SerializeField] private TMP_Text[] Texts;
    public bool resetOnClick;

    public void OnPointerExit(PointerEventData eventData)
    {
        // fullyExited is false while the pointer moves onto a child of this object, so hovering
        // inner elements keeps the highlight on.
        if (!eventData.fullyExited) return;

        HoverDisable();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        HoverEnable();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Clears the highlight on press; otherwise it stays lit until the pointer leaves.
        if (resetOnClick) HoverDisable();
    }

    // Public calls. Made easier for UnityEvents in inspector
    public void HoverEnable()
    {
        SetHoverableImages(true);
    }

    public void HoverDisable()
    {
        SetHoverableImages(false);
    }

    private void SetHoverableImages(bool activeState)
    {
        // A null array means nothing is toggled.
        if (hoverTogglableImages != null)
            foreach (Image image in hoverTogglableImages)
                image.gameObject.SetActive(activeState);
    }
}
