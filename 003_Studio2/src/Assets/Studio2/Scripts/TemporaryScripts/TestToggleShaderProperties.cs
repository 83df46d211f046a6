/*
 * Reads and flips shader settings on this object's renderer materials, and picks the object's
 * layer from the outline, hands and face flags. Setup loads the materials once and copies their
 * current values into the flags. Each hands, face or ghost Set method runs Setup first if it has
 * not run, then writes the property to every material. The hands and face setters and
 * ToggleOutline then recompute the layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Studio2.CustomInspector;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Studio2.Scripts.TemporaryScripts
{
    public class TestToggleShaderProperties : MonoBehaviour
    {
        [SerializeField] private bool IsOutlineVisible;

        [SerializeField] private bool Zwrite;
        [SerializeField] private bool HandsOnly;
        [SerializeField] private bool FaceOnly;
        [SerializeField] private bool IsGhost;

        /// <summary>
        /// Set once Setup has run, so the Set methods load the materials and read the flags only on
        /// first use.
        /// </summary>
        private bool isSetUp;
        /// <summary>
        /// Starts empty and is filled once by PopulateMaterials; later calls reuse the same list.
        /// </summary>
        private List<Material> materials = new List<Material>();

        private void Awake()
        {
            ShaderTestUIController.instance.AddToggleTester(this);
        }

        [Button]
        public void Setup()
        {
            PopulateMaterials();

            // Every material overwrites the same three flags, so with several materials the last
            // one's values are what remain.
            foreach (var material in materials)
            {
                var handsOnly = material.GetFloat("_EnableHandsOnlyMode");
                // A float above 0.5 counts as on, which fits the 1 or 0 that the Set methods
                // write.
                HandsOnly = handsOnly > 0.5f;

                var faceOnly = material.GetFloat("_EnableFaceOnlyMode");
                FaceOnly = faceOnly > 0.5f;

                var alphaVal = material.GetColor("_Color").a;
                // An alpha below 0.8 counts as ghosted, so 0.5 gives true and 1 gives false.
                IsGhost = alphaVal < 0.8f;
            }

            isSetUp = true;
        }

        [Button]
        public void ToggleZWriteBoolean()
        {
            Zwrite = !Zwrite;

            foreach (var material in materials)
            {
                // ZWrite is stored as a float, 1 for on and 0 for off.
                material.SetFloat("_ZWrite", Zwrite ? 1f : 0f);
            }
        }

        [Button]
        public void ToggleHandsOnly()
        {
            HandsOnly = !HandsOnly;
            // SetHandsOnly may run Setup, which rereads the flag from the material, but it then
            // assigns the passed state back, so the flip holds.
            SetHandsOnly(HandsOnly);
        }

        public void SetHandsOnly(bool state)
        {
            if (!isSetUp)
            {
                Setup();
            }

            // This is assigned after Setup because Setup overwrites HandsOnly with the material's
            // value.
            HandsOnly = state;

            foreach (var material in materials)
            {
                material.SetFloat("_EnableHandsOnlyMode", state ? 1f : 0f);
            }

            // The layer depends on HandsOnly, so it is recomputed after the flag changes.
            UpdateLayer();
        }

        [Button]
        public void ToggleFaceOnly()
        {
            FaceOnly = !FaceOnly;
            SetFaceOnly(FaceOnly);
        }

        public void SetFaceOnly(bool state)
        {
            if (!isSetUp)
            {
                Setup();
            }

            FaceOnly = state;

            foreach (var material in materials)
            {
                material.SetFloat("_EnableFaceOnlyMode", state ? 1f : 0f);
            }

            UpdateLayer();
        }

        [Button]
        public void ToggleGhostOnly()
        {
            IsGhost = !IsGhost;
            SetGhostOnly(IsGhost);
        }

        public void SetGhostOnly(bool state)
        {
            if (!isSetUp)
            {
                Setup();
            }

            IsGhost = state;

            foreach (var material in materials)
            {
                var color = material.GetColor("_BaseColor");
                // Only alpha changes, and the red, green and blue read from the material are
                // written back unchanged.
                color.a = state ? 0.5f : 1f;
                material.SetColor("_BaseColor", color);
            }
        }

        private void PopulateMaterials()
        {
            // A list that is already filled is kept, so the renderer is queried only once.
            if (materials.Count > 0)
            {
                return;
            }

            var renderer = this.GetComponent<Renderer>();
            // Renderer.materials returns per-renderer material instances, so these edits affect
            // this object rather than shared material assets.
            materials = renderer.materials.ToList();
        }

        [Button]
        public void ToggleOutline()
        {
            IsOutlineVisible = !IsOutlineVisible;
            UpdateLayer();
        }

        private void UpdateLayer()
        {
            // Default is used whenever the outline is off, whatever the hands and face flags are.
            var layer = LayerMask.NameToLayer("Default");

            if (IsOutlineVisible)
            {
                // With the outline on, HandsOnly true and FaceOnly false give OutlineHandsOnly,
                // and both true give OutlineHandsFace.
                if (HandsOnly && FaceOnly)
                {
                    layer = LayerMask.NameToLayer("OutlineHandsFace");
                }
                else if (HandsOnly)
                {
                    layer = LayerMask.NameToLayer("OutlineHandsOnly");
                }
                else if (FaceOnly)
                {
                    layer = LayerMask.NameToLayer("OutlineFace");
                }
                else
                {
                    layer = LayerMask.NameToLayer("OutlineFull");
                }
            }

            this.gameObject.layer = layer;
        }
    }
}
