/*
 * Drives the start-up splash overlay through its CanvasGroup. Initialize sets the version and
 * hides the spinner and the progress bar. Show makes the overlay fully opaque and active. The
 * status, percentage and log calls then update the texts while start-up runs. FadeOut is a
 * coroutine, so it runs only when started with StartCoroutine; it lowers the alpha to zero and
 * then deactivates the object.
 */
using System.Collections;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.Views.Splash
{
    /// <summary>
    /// The start-up splash: version, status message, a spinner or a download progress bar, and the start-up progress log.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class SplashScreen : MonoBehaviour
    {
        [SerializeField] private TMP_Text _versionText;
        [SerializeField] private TMP_Text _statusText;
        [SerializeField] private TMP_Text _progressText;
        [SerializeField] private TMP_Text _percentageText;
        [SerializeField] private Slider _progressBar;
        [SerializeField] private GameObject _loadingSpinner;
        /// <summary>
        /// The fade duration in seconds. If it is zero or less, FadeOut skips the loop and hides
        /// the overlay at once.
        /// </summary>
        [SerializeField] private float _fadeOutSeconds = 0.5f;

        /// <summary>
        /// Every line stays for the object's lifetime, and each append redraws the whole
        /// accumulated text.
        /// </summary>
        private readonly StringBuilder _progressLog = new StringBuilder();
        private CanvasGroup _canvasGroup;

        private void Awake()
        {
            // RequireComponent guarantees that this lookup finds a CanvasGroup.
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        public void Initialize(string environmentVersion)
        {
            _versionText.text = environmentVersion;
            _statusText.text = string.Empty;
            SetShowProgressBar(false);
            SetShowLoadingSpinner(false);
        }

        public void Show()
        {
            // The alpha is reset because FadeOut leaves it at 0.
            _canvasGroup.alpha = 1f;
            gameObject.SetActive(true);
        }

        public void SetShowLoadingSpinner(bool show)
        {
            _loadingSpinner.SetActive(show);
        }

        public void SetStatusMessage(string message)
        {
            _statusText.text = message;
        }

        public void SetShowProgressBar(bool show)
        {
            _progressBar.gameObject.SetActive(show);
            _percentageText.gameObject.SetActive(show);
            // Showing or hiding the bar always resets it to 0%.
            SetProgressPercentage(0);
        }

        public void SetProgressPercentage(int percentage)
        {
            // There is no clamping. With the slider's default 0 to 1 range, a value of 45 sets the
            // slider to 0.45 and the label to "45%".
            _progressBar.value = percentage / 100f;
            _percentageText.text = $"{percentage}%";
        }

        public void AddProgressText(string text)
        {
            _progressLog.AppendLine(text);
            _progressText.text = _progressLog.ToString();
        }

        public void AddProgressExceptionText(string text)
        {
            // Wraps the text in a TextMeshPro rich-text colour tag, so the line is shown in red.
            AddProgressText($"<color=red>{text}</color>");
        }

        public IEnumerator FadeOut()
        {
            float startAlpha = _canvasGroup.alpha;
            // Advances once per frame by the frame's delta time.
            for (float elapsed = 0f; elapsed < _fadeOutSeconds; elapsed += Time.deltaTime)
            {
                // Starting at alpha 1 with a 0.5 s fade, an elapsed time of 0.25 s gives an alpha
                // of 0.5.
                _canvasGroup.alpha = Mathf.Lerp(startAlpha, 0f, elapsed / _fadeOutSeconds);
                yield return null;
            }

            // The loop stops before the ratio reaches 1, so zero is set explicitly before the
            // object is deactivated.
            _canvasGroup.alpha = 0f;
            gameObject.SetActive(false);
        }
    }
}
