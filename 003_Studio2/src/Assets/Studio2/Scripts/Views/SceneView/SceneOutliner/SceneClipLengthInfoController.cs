using TMPro;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.SceneOutliner
{
    /// <summary>
    /// The line under the clips section telling how much of the scene's clip-length allowance is used.
    /// </summary>
    public class SceneClipLengthInfoController : MonoBehaviour
    {
        [SerializeField] private TMP_Text _durationText;
        [SerializeField] private TMP_Text _descriptionText;

        public float TotalClipsSeconds { get; private set; }

        public void UpdateTotalSceneClipsDuration(float totalClipsSeconds, string totalClipsDurationText, string totalClipsDurationDescription)
        {
            TotalClipsSeconds = totalClipsSeconds;
            _durationText.text = totalClipsDurationText;
            _descriptionText.text = totalClipsDurationDescription;
            gameObject.SetActive(!string.IsNullOrEmpty(totalClipsDurationText));
        }
    }
}
