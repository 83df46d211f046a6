// Stand-in for Unity's rendering objects (UnityEngine.CoreModule): Camera, Renderer, MeshRenderer, Material,
// MaterialPropertyBlock, Texture, Texture2D, RenderTexture, Sprite. Nothing is drawn; values set on them are kept.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Object o in UnityPlayerLoop.FindObjects(typeof(Camera), false))
                {
                    Camera camera = (Camera)o;
                    if (camera.enabled && camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        /// <summary>Perspective projection of a world point to pixels (origin bottom-left, z = distance along the view).</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            // The projection here is always perspective, built from fieldOfView and the whole
            // Screen; Unity instead uses the camera's own projection and pixel rect, so
            // orthographic mode and the viewport rect play no part in this stub.
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * local.z;
            float aspect = (float)Screen.width / Screen.height;
            float nx = halfHeight == 0f ? 0f : local.x / (halfHeight * aspect);
            float ny = halfHeight == 0f ? 0f : local.y / halfHeight;
            return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, local.z);
        }
    }

    public partial class Renderer : Component
    {
        [SerializeField]
        private Material[] m_Materials = new Material[0];

        private MaterialPropertyBlock propertyBlock;

        public Material material
        {
            // Returns the stored material itself; Unity's getter instead gives this renderer its
            // own copy of the shared material, so here changes reach every renderer holding it.
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set => m_Materials = new[] { value };
        }

        public Material[] materials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = (Material[])value.Clone();
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyFrom(propertyBlock);

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            propertyBlock = new MaterialPropertyBlock();
            propertyBlock.CopyFrom(properties);
        }
    }

    public partial class MeshRenderer : Renderer
    {
    }

    public partial class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public void SetFloat(string name, float value) => floats[name] = value;

        public float GetFloat(string name) => floats.TryGetValue(name, out float value) ? value : 0f;

        public void SetColor(string name, Color value) => colors[name] = value;

        public Color GetColor(string name) => colors.TryGetValue(name, out Color value) ? value : Color.clear;
    }

    public sealed partial class MaterialPropertyBlock
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            values.Clear();
            if (other != null)
            {
                foreach (KeyValuePair<string, object> pair in other.values)
                {
                    values[pair.Key] = pair.Value;
                }
            }
        }

        public void Clear() => values.Clear();

        public void SetColor(string name, Color value) => values[name] = value;
    }

    public partial class Texture : Object
    {
        public virtual int width { get; set; }

        public virtual int height { get; set; }
    }

    public sealed partial class Texture2D : Texture
    {
        /// <summary>
        /// Its width and height stay 0 and it holds no pixels, unlike Unity's whiteTexture, a small
        /// texture of white pixels.
        /// </summary>
        public static Texture2D whiteTexture { get; } = new Texture2D();
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0
    }

    public partial class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public int depth { get; set; }

        public RenderTextureFormat format { get; set; }
    }

    public sealed partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height) };
    }
}

namespace UnityEngine
{
    /// <summary>A GPU data buffer in Unity; the first commit only imports its static members and uses none.</summary>
    public sealed partial class GraphicsBuffer
    {
        private GraphicsBuffer()
        {
        }
    }
}
