// Stand-in for Unity's UnityEngine.RectTransform (UnityEngine.CoreModule): anchors, pivot, size and the rect they give; a
// change of size sends OnRectTransformDimensionsChange to the components of its GameObject and of the children whose size follows.
namespace UnityEngine
{
    public sealed partial class RectTransform : Transform
    {
        [SerializeField]
        private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);

        [SerializeField]
        private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);

        [SerializeField]
        private Vector2 m_AnchoredPosition = Vector2.zero;

        [SerializeField]
        private Vector2 m_SizeDelta = new Vector2(100f, 100f);

        [SerializeField]
        private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get => m_AnchorMin; set => ChangeDimensions(() => m_AnchorMin = value); }

        public Vector2 anchorMax { get => m_AnchorMax; set => ChangeDimensions(() => m_AnchorMax = value); }

        public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }

        public Vector2 sizeDelta { get => m_SizeDelta; set => ChangeDimensions(() => m_SizeDelta = value); }

        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }

        private Vector2 ParentSize => parent is RectTransform p ? p.rect.size : Vector2.zero;

        public Rect rect
        {
            get
            {
                Vector2 size = Vector2.Scale(ParentSize, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get => m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                ChangeDimensions(() => m_SizeDelta -= offset);
                m_AnchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                ChangeDimensions(() => m_SizeDelta += offset);
                m_AnchoredPosition += Vector2.Scale(offset, m_Pivot);
            }
        }

        private void ChangeDimensions(System.Action change)
        {
            Vector2 before = rect.size;
            change();
            Vector2 delta = rect.size - before;
            if (delta != Vector2.zero)
            {
                DimensionsChanged(delta);
            }
        }

        /// <summary>Sends the message here, then to each child whose anchors are apart in an axis that changed.</summary>
        private void DimensionsChanged(Vector2 delta)
        {
            UnityPlayerLoop.SendToGameObject(gameObject, "OnRectTransformDimensionsChange");
            foreach (Transform child in children.ToArray())
            {
                if (child is RectTransform rectChild)
                {
                    Vector2 childDelta = Vector2.Scale(delta, rectChild.m_AnchorMax - rectChild.m_AnchorMin);
                    if (childDelta != Vector2.zero)
                    {
                        rectChild.DimensionsChanged(childDelta);
                    }
                }
            }
        }

        /// <summary>
        /// A null array or one shorter than four throws here, while Unity logs an error and returns
        /// without writing.
        /// </summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.x, r.y, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.x, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.y, 0f));
        }
    }
}
