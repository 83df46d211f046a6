/*
 * Checks SplashScreen's FadeOut coroutine on the frame loop. The splash is built inactive, and its
 * private text, progress bar and spinner fields are filled by reflection. It is then activated,
 * initialised with a version string and shown before the fade starts. Two 0.25 s frames follow:
 * after the first, the alpha must be 0.5 with the object still active; after the second, the
 * object must be inactive.
 */
using System.Reflection;
using Studio2.Scripts.Views.Splash;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Studio2.Tests.Start
{
    [Collection("Start")]
    public class SplashScreenTests
    {
        [Fact]
        public void FadeOutLowersTheAlphaOverHalfASecondThenHidesTheSplash()
        {
            UnityPlayerLoop.Reset();
            var splashObject = new GameObject("SplashScreen");
            splashObject.SetActive(false);
            var canvasGroup = splashObject.AddComponent<CanvasGroup>();
            var splash = splashObject.AddComponent<SplashScreen>();
            foreach (string text in new[] { "_versionText", "_statusText", "_progressText", "_percentageText" })
            {
                // Each private text field gets its own TextMeshProUGUI on a separate object named
                // after the field.
                Set(splash, text, new GameObject(text).AddComponent<TextMeshProUGUI>());
            }
            Set(splash, "_progressBar", new GameObject("ProgressBar").AddComponent<Slider>());
            Set(splash, "_loadingSpinner", new GameObject("Spinner"));
            splashObject.SetActive(true);
            splash.Initialize("production-3.40.2.7");
            splash.Show();

            splash.StartCoroutine(splash.FadeOut());
            UnityPlayerLoop.RunFrame(0.25f);
            float halfway = canvasGroup.alpha;
            bool shownHalfway = splashObject.activeSelf;
            UnityPlayerLoop.RunFrame(0.25f);

            // A quarter second into a half-second fade from full alpha gives 1 − 0.25 / 0.5 = 0.5.
            Assert.Equal(0.5f, halfway, 3);
            Assert.True(shownHalfway);
            Assert.False(splashObject.activeSelf);
            UnityPlayerLoop.Reset();
        }

        private static void Set(object component, string field, object value)
        {
            // An unknown field name makes GetField return null, and the SetValue call then throws.
            component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
        }
    }
}
