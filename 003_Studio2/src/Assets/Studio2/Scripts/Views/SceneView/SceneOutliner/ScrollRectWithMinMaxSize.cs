using UnityEngine;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.Views.SceneView.SceneOutliner
{
    /// <summary>
    /// A scroll view whose height follows its content between a minimum and a maximum.
    /// </summary>
    public class ScrollRectWithMinMaxSize : ScrollRect
    {
        public float m_verticalMin;
        public float m_verticalMax = float.MaxValue;

        public float CurrentHeight { get; private set; }

        public void ForceExecuteUpdateSize()
        {
            float contentHeight = content != null ? content.rect.height : 0f;
            CurrentHeight = Mathf.Clamp(contentHeight, m_verticalMin, Mathf.Max(m_verticalMin, m_verticalMax));
        }
    }
}
