/*
 * Tints every material of this object's renderer with the studio's yellow signal color while
 * highlighted, then puts back a recorded base color. Pointer enter and exit drive the highlight
 * when setOnMouseHover is set; other code can use StartHighlight, StopHighlight or
 * ToggleHighlight.
 */
using System.Linq;
using Studio2.Scripts.UI.ColorManagement;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Studio2.Scripts.UI
{
    public class ObjectHighlighter : MonoBehaviour
        , IPointerEnterHandler, IPointerExitHandler
    {

        private Material[] _objectMaterials;

        private Color _originalColor;

        private bool _isHighlighted = false;

        public bool IsHighlighted { get => _isHighlighted;}

        private void Awake()
        {
            // Renderer.materials gives this renderer its own material instances, so the color
            // changes do not reach other objects that share the asset.
            _objectMaterials = GetComponent<Renderer>().materials;
            
            // Only the first material's _BaseColor is kept, with magenta if there are no
            // materials; StopHighlight writes this one color to every material.
            _originalColor = _objectMaterials.FirstOrDefault()?.GetColor("_BaseColor") ?? Color.magenta;

        }

        [SerializeField] private bool setOnMouseHover = true;

        public void OnPointerEnter(PointerEventData eventData)
        {
            if(setOnMouseHover)
                StartHighlight();
        }


        public void OnPointerExit(PointerEventData eventData)
        {
            if(setOnMouseHover)
                StopHighlight();
        }

        public void StartHighlight()
        {
            foreach (var material in _objectMaterials)
            {
                material.SetColor("_BaseColor", StudioColorManager.GetColor(StudioColorTags.SignalYellow500));
            }
            _isHighlighted = true;
        }

        public void StopHighlight()
        {
            foreach (var material in _objectMaterials)
            {
                material.SetColor("_BaseColor", _originalColor);
            }
            _isHighlighted = false;
        }

        public void ToggleHighlight(bool toggle)
        {
            if (toggle)
                StartHighlight();
            else
                StopHighlight();
        }
    }
}
