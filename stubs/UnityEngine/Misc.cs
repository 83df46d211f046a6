// Stand-in for smaller Unity types (UnityEngine.CoreModule/UIModule): CanvasGroup, ScriptableObject, RectOffset and
// Unity's exceptions.
using System;

namespace UnityEngine
{
    public sealed partial class CanvasGroup : Behaviour
    {
        [SerializeField]
        private float m_Alpha = 1f;

        [SerializeField]
        private bool m_Interactable = true;

        [SerializeField]
        private bool m_BlocksRaycasts = true;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }

        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
    }

    public partial class ScriptableObject : Object
    {
    }

    [Serializable]
    public partial class RectOffset
    {
        /// <summary>
        /// No bottom edge is kept here, unlike Unity's RectOffset, which also has bottom,
        /// horizontal and vertical.
        /// </summary>
        [SerializeField]
        private int m_Left;

        [SerializeField]
        private int m_Right;

        [SerializeField]
        private int m_Top;

        public int left { get => m_Left; set => m_Left = value; }

        public int right { get => m_Right; set => m_Right = value; }

        public int top { get => m_Top; set => m_Top = value; }
    }

    public partial class MissingComponentException : SystemException
    {
        public MissingComponentException(string message) : base(message)
        {
        }
    }

    public partial class MissingReferenceException : SystemException
    {
        public MissingReferenceException(string message) : base(message)
        {
        }
    }
}
