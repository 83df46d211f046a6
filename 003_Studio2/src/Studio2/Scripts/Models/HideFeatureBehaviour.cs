/*
 * Keeps its GameObject's active state in step with the visibility flag of one development feature,
 * looked up in HideFeaturesManager.developmentFeatures by the chosen enum value. Awake subscribes
 * to the flag's change event and applies its current value, and OnDestroy removes the
 * subscription.
 */
using Assets.Studio2.Scripts.Managers;
using Studio2.Scripts.Managers;
using UnityEngine;

namespace Studio2.Scripts.Models
{
    public class HideFeatureBehaviour : MonoBehaviour
    {
        public DevelopmentFeatureItemsEnum developmentFeatureItemsEnum;
        public bool invertedBool;

        private void Awake()
        {
            HideFeaturesManager.developmentFeatures[developmentFeatureItemsEnum].isVisible.onValueChanged += IsVisible_onValueChanged;
            CheckValue((HideFeaturesManager.developmentFeatures[developmentFeatureItemsEnum].isVisible.Value));
        }

        private void OnDestroy()
        {
            HideFeaturesManager.developmentFeatures[developmentFeatureItemsEnum].isVisible.onValueChanged -= IsVisible_onValueChanged;
        }

        private void IsVisible_onValueChanged(object sender, bool e)
        {
            CheckValue(e);
        }

        void CheckValue(bool value)
        {
            // With invertedBool set, a visible feature hides the object: value true gives activate
            // false. SetActive is called only when the state really changes.
            var activate = invertedBool ? !value : value;
            if (gameObject.activeSelf != activate)
            {
                gameObject.SetActive(activate);
            }
        }
    }
}
