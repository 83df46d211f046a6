/*
 * Holds one bone's mapped flag, tints its image with the mapped or unmapped colour whenever the
 * flag is set, and forwards any pointer click, whatever the button, as onClick.
 */
using System;
using EntityTypes.Animation;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Studio2.Scripts.Views.DetailsView.UI.HumanoidComponent
{
    /// <summary>One bone of the characterization figure: shows whether the bone is mapped and reports clicks.</summary>
    public class HumanoidBoneBehaviour : MonoBehaviour, IPointerClickHandler
    {
        public HumanBodyBone bone;
        [SerializeField] private Image image;
        [SerializeField] private Color mappedColor = Color.green;
        [SerializeField] private Color unmappedColor = Color.red;

        public event EventHandler onClick;

        public bool isMapped { get; private set; }

        public void SetMapped(bool mapped)
        {
            isMapped = mapped;
            // Without an assigned image, only the flag changes.
            if (image != null)
            {
                image.color = mapped ? mappedColor : unmappedColor;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // The sender is this behaviour; CharacterizationPanel casts it back to tell which bone
            // was clicked.
            onClick?.Invoke(this, EventArgs.Empty);
        }
    }
}
