using UnityEngine;

namespace Studio.Scripts.Jalvorix.UI
{
    /// <summary>
    /// The scale of the studio's UI: its <see cref="scaleFactor"/> scales the UI root it sits on, and panels divide
    /// pointer movements by it to get UI units.
    /// </summary>
    public class UIScaler : MonoBehaviour, IUIScaler
    {
        public static UIScaler instance { get; private set; }

        public readonly EventVariable<float> scaleFactor = new EventVariable<float>(1f);

        private void Awake()
        {
            instance = this;
            scaleFactor.onValueChanged += ScaleFactor_onValueChanged;
            ApplyScale(scaleFactor.Value);
        }

        private void OnDestroy()
        {
            scaleFactor.onValueChanged -= ScaleFactor_onValueChanged;
            if (instance == this)
            {
                instance = null;
            }
        }

        public float GetScaleFactor()
        {
            return scaleFactor.Value;
        }

        private void ScaleFactor_onValueChanged(object sender, float value)
        {
            ApplyScale(value);
        }

        private void ApplyScale(float value)
        {
            transform.localScale = new Vector3(value, value, 1f);
        }
    }
}
