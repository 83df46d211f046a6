// Stand-in for Unity's UnityEngine.UI layout (com.unity.ugui): LayoutElement, LayoutGroup and its horizontal/vertical/grid
// kinds, LayoutUtility, LayoutRebuilder. Layout groups keep their settings; a rebuild (LayoutRebuilder.ForceRebuildLayoutImmediate,
// or the end of a frame after SetDirty) runs their layout methods, which the built-in kinds leave empty (placing is
// drawing) and the program's own groups override.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class LayoutElement : UIBehaviour
    {
        [SerializeField]
        private bool m_IgnoreLayout;

        [SerializeField]
        private float m_MinWidth = -1f;

        [SerializeField]
        private float m_PreferredWidth = -1f;

        public virtual float minWidth { get => m_MinWidth; set => m_MinWidth = value; }

        internal float PreferredWidth => Mathf.Max(m_MinWidth, m_PreferredWidth);

        internal bool IgnoreLayout => m_IgnoreLayout;
    }

    public abstract partial class LayoutGroup : UIBehaviour
    {
        [SerializeField]
        protected RectOffset m_Padding = new RectOffset();

        private readonly List<RectTransform> children = new List<RectTransform>();
        private Vector2 totalMinSize;
        private Vector2 totalPreferredSize;

        public RectOffset padding
        {
            get => m_Padding;
            set => m_Padding = value;
        }

        protected RectTransform rectTransform => transform as RectTransform;

        /// <summary>The active RectTransform children that do not ignore layout.</summary>
        protected List<RectTransform> rectChildren => children;

        internal float PreferredWidth => Mathf.Max(totalMinSize.x, totalPreferredSize.x);

        public virtual void CalculateLayoutInputHorizontal()
        {
            children.Clear();
            foreach (Transform child in transform)
            {
                if (child is RectTransform rect && child.gameObject.activeInHierarchy)
                {
                    LayoutElement element = rect.GetComponent<LayoutElement>();
                    if (element == null || !element.isActiveAndEnabled || !element.IgnoreLayout)
                    {
                        children.Add(rect);
                    }
                }
            }
        }

        public abstract void CalculateLayoutInputVertical();

        public abstract void SetLayoutHorizontal();

        public abstract void SetLayoutVertical();

        /// <summary>Sets the group's own minimum and preferred size along the axis (0 horizontal, 1 vertical).</summary>
        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            totalMinSize[axis] = totalMin;
            totalPreferredSize[axis] = totalPreferred;
        }

        /// <summary>Places the child at <paramref name="pos"/> from the top-left corner along the axis (0 horizontal, 1 vertical).</summary>
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos)
        {
            if (rect == null)
            {
                return;
            }
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = new Vector2(0f, 1f);
            Vector2 anchored = rect.anchoredPosition;
            float size = rect.sizeDelta[axis];
            anchored[axis] = axis == 0 ? pos + size * rect.pivot[axis] : -pos - size * (1f - rect.pivot[axis]);
            rect.anchoredPosition = anchored;
        }

        /// <summary>Asks for a layout rebuild at the end of the frame.</summary>
        protected void SetDirty()
        {
            if (IsActive())
            {
                LayoutRebuilder.MarkForRebuild(this);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        internal void Rebuild()
        {
            CalculateLayoutInputHorizontal();
            SetLayoutHorizontal();
            CalculateLayoutInputVertical();
            SetLayoutVertical();
        }
    }

    public abstract partial class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField]
        protected float m_Spacing;

        public float spacing
        {
            get => m_Spacing;
            set
            {
                m_Spacing = value;
                SetDirty();
            }
        }

        public override void CalculateLayoutInputVertical()
        {
        }

        public override void SetLayoutHorizontal()
        {
        }

        public override void SetLayoutVertical()
        {
        }
    }

    public partial class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public partial class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public partial class GridLayoutGroup : LayoutGroup
    {
        [SerializeField]
        protected Vector2 m_CellSize = new Vector2(100f, 100f);

        [SerializeField]
        protected Vector2 m_Spacing = Vector2.zero;

        public Vector2 cellSize
        {
            get => m_CellSize;
            set
            {
                m_CellSize = value;
                SetDirty();
            }
        }

        public Vector2 spacing
        {
            get => m_Spacing;
            set
            {
                m_Spacing = value;
                SetDirty();
            }
        }

        public override void CalculateLayoutInputVertical()
        {
        }

        public override void SetLayoutHorizontal()
        {
        }

        public override void SetLayoutVertical()
        {
        }
    }

    public static partial class LayoutUtility
    {
        /// <summary>The preferred width on the object: a LayoutElement's, which overrides a layout group's, else 0.</summary>
        public static float GetPreferredWidth(RectTransform rect)
        {
            LayoutElement element = rect.GetComponent<LayoutElement>();
            if (element != null && element.isActiveAndEnabled)
            {
                return Mathf.Max(0f, element.PreferredWidth);
            }
            LayoutGroup group = rect.GetComponent<LayoutGroup>();
            if (group != null && group.IsActive())
            {
                group.CalculateLayoutInputHorizontal();
                return group.PreferredWidth;
            }
            return 0f;
        }
    }

    public partial class LayoutRebuilder
    {
        private static readonly List<LayoutGroup> dirty = new List<LayoutGroup>();

        internal static void MarkForRebuild(LayoutGroup group)
        {
            if (!dirty.Contains(group))
            {
                dirty.Add(group);
            }
        }

        /// <summary>Runs the layout of every layout group under the rectangle now, the deepest first.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            List<LayoutGroup> groups = new List<LayoutGroup>(layoutRoot.GetComponentsInChildren<LayoutGroup>());
            groups.Reverse();
            foreach (LayoutGroup group in groups)
            {
                if (group.IsActive())
                {
                    group.Rebuild();
                }
            }
        }

        /// <summary>The layout pass of a frame: rebuilds the groups marked dirty since the last one.</summary>
        internal static void RebuildDirty()
        {
            LayoutGroup[] groups = dirty.ToArray();
            dirty.Clear();
            foreach (LayoutGroup group in groups)
            {
                if (group != null && group.IsActive())
                {
                    group.Rebuild();
                }
            }
        }
    }
}
