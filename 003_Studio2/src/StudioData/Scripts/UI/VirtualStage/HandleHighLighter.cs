using System.Linq;
using Studio2.Scripts.UI.ColorManagement;
using UnityEngine;

namespace Studio2.Scripts.UI
{
    public class HandleHighLighter : MonoBehaviour
    {
        public Color hightlightColor;

        public MeshRenderer meshRenderer;

        public bool _isHighlighted = false;

        public MaterialPropertyBlock block;

        private void Awake()
        {
            block = new MaterialPropertyBlock();
            meshRenderer = gameObject.GetComponent<MeshRenderer>();
        }

        /// <summary>
        /// Sets HandleHighLighter object emission color to the highlight color.
        /// </summary>
        [ContextMenu("StartHightLight")]
        public void StartHighlight()
        {
            GetPropertyBlock();

            block.SetColor("_EmissionColor", hightlightColor);
            SetPropertyBlock();
            _isHighlighted = true;

        }

        /// <summary>
        /// Resets HandleHighLighter object emission color and property block.
        /// </summary>
        [ContextMenu("StopHightLight")]
        public void StopHighlight()
        {
            GetPropertyBlock();

            block.Clear();
            SetPropertyBlock();
            _isHighlighted = false;

        }

        /// <summary>
        ///  Gets HandleHighLighter property block from the mesh renderer, creating it if lost
        /// </summary>
        private void GetPropertyBlock()
        {
            if (block == null)
                block = new MaterialPropertyBlock();

            meshRenderer.GetPropertyBlock(block);
        }

        /// <summary>
        /// Sets HandleHighLighter property block to mesh renderer.
        /// </summary>
        private void SetPropertyBlock()
        {
            meshRenderer.SetPropertyBlock(block);
        }

    }
}
