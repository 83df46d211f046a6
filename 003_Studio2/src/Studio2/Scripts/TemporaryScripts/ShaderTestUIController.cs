using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.TemporaryScripts
{
    /// <summary>
    /// Temporary shader test panel: its toggles switch hands-only, face-only and ghost mode on every
    /// <see cref="TestToggleShaderProperties"/> that registered with it.
    /// </summary>
    public class ShaderTestUIController : MonoBehaviour
    {
        /// <summary>
        /// Testers reach the panel through this static, which is set in Awake. Registering before
        /// this Awake has run finds it null, and the last controller to wake replaces any earlier
        /// one.
        /// </summary>
        public static ShaderTestUIController instance { get; private set; }

        [SerializeField] private Toggle handsOnlyToggle;
        [SerializeField] private Toggle faceOnlyToggle;
        [SerializeField] private Toggle ghostToggle;

        private readonly List<TestToggleShaderProperties> _testers = new List<TestToggleShaderProperties>();

        private void Awake()
        {
            instance = this;
            // A toggle change sets only its own property. Testers that register later are not
            // given the current toggle states.
            handsOnlyToggle.onValueChanged.AddListener(state => ForEachTester(tester => tester.SetHandsOnly(state)));
            faceOnlyToggle.onValueChanged.AddListener(state => ForEachTester(tester => tester.SetFaceOnly(state)));
            ghostToggle.onValueChanged.AddListener(state => ForEachTester(tester => tester.SetGhostOnly(state)));
        }

        public void AddToggleTester(TestToggleShaderProperties tester)
        {
            // Nothing checks for duplicates, so a tester added twice receives each change twice.
            _testers.Add(tester);
        }

        private void ForEachTester(Action<TestToggleShaderProperties> action)
        {
            // Destroyed testers compare equal to null under Unity's overloaded equality, so they
            // are removed here before the action runs on the rest.
            _testers.RemoveAll(tester => tester == null);
            _testers.ForEach(action);
        }
    }
}
