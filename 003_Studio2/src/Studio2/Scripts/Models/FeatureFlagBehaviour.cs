/*
 * Shows or hides its GameObject according to one UI feature flag. On Awake it loads the flag list
 * and finds the flag whose Name equals selectedFlag. In play mode it then sets the object active
 * to inverted XOR that flag's enabled state.
 */
using System.Linq;
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Helper;
using Entities.Helper;
using Serilog;
using UnityEngine;
using Logger = Entities.Abstractions.Helper.Logger;
using ILogger = Serilog.ILogger;

namespace Studio2.Scripts.Models
{
    public class FeatureFlagBehaviour : MonoBehaviour
    {
        public FeatureFlagForUI[] featureFlags;
        
        [HideInInspector] public int choiceIndex;
        [HideInInspector] public string selectedFlag;
        [HideInInspector] public bool inverted;

        private ILogger _logger;

        private void Awake()
        {
            _logger = Logger.GetLogger<FeatureFlagBehaviour>().WithUnityContext(this);
            SetFeatureFlagTypes();
            UpdateFeatureFlag();
        }

        public void SetFeatureFlagTypes()
        {
            // Replaces whatever array was serialized on the component, so the lookup in Awake runs
            // against the current UI flag list.
            featureFlags = FeatureFlags.UIFlags;
        }

        public void UpdateFeatureFlag()
        {
            var selectedFeatureFlag = featureFlags.FirstOrDefault(x => x.Name == selectedFlag);
            if (selectedFeatureFlag == null)
                return;
            
            var active = selectedFeatureFlag.IsEnabled();
            // Example: inverted true with the flag enabled gives false, so the object is
            // deactivated. Outside play mode the result is only logged.
            if (Application.isPlaying)
                gameObject.SetActive(inverted ^ active);
            else
            {
                _logger.Debug($"this is gonna be disabled {inverted ^ active}", transform);
            }
        }
    }
}
