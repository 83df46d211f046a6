/*
 * Sets the fill amount of a UI Image assigned in the inspector, so callers can drive a fill bar.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSAssetUsageCount
{
    public class UpdateFillAmount : MonoBehaviour
    {
        [SerializeField] private Image FillAmountImage;

        public void UpdateImageFillAmount(float fillAmount) 
            => FillAmountImage.fillAmount = fillAmount;
    }
}
