/*
 * Tracks which onboarding sections the user has dismissed, in a private list that Newtonsoft.Json
 * serializes because of its JsonProperty attribute. IsSectionVisible combines the global
 * onboarding setting, the NONE value and that list. HideSection adds to the list and saves player
 * prefs, and ResetOnboardingValues clears it, saves only on request and then notifies
 * onOnboardingValuesReset.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Studio2.Scripts.InfoContent;

namespace Studio2.Scripts.Managers
{
    /// <summary>
    /// Holds the different state variables needed to allow for
    /// showing or hiding onboarding content
    /// </summary>
    public class StudioOnboardingState
    {
        [JsonProperty]
        private readonly List<OnboardingSection> _hiddenSections;

        public StudioOnboardingState()
        {
            _hiddenSections = new List<OnboardingSection>();
        }

        public bool IsSectionVisible(OnboardingSection section)
        {
            // The global setting wins: when onboarding is disabled every section is hidden,
            // whatever the list holds.
            if (!StudioRuntimeUnity.playerPrefs.studioSettingsOptions.IsOnboardingContentEnabled.Value)
            {
                return false;
            }

            if (section == OnboardingSection.NONE)
            {
                return false;
            }
            return !_hiddenSections.Contains(section);
        }

        public void HideSection(OnboardingSection section)
        {
            // A repeat hide returns before saving, so the list keeps no duplicates and no
            // redundant save happens.
            if (_hiddenSections.Contains(section))
            {
                return;
            }
            
            _hiddenSections.Add(section);
            StudioRuntimeUnity.playerPrefs.Save();
        }

        public bool HasOnboardingValues()
        {
            return (_hiddenSections.Count > 0);  
        }

        public void ResetOnboardingValues(bool save)
        {
            _hiddenSections.Clear();
            
            // With save false the cleared list stays unpersisted until some later Save call,
            // though the event below still fires.
            if (save)
            {
                StudioRuntimeUnity.playerPrefs.Save();
            }
            
            onOnboardingValuesReset?.Invoke(this, EventArgs.Empty);
        }
        
        // Events
        public event EventHandler onOnboardingValuesReset;
    }
}
