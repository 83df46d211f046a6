/*
 * Lists onboarding sections for detail panels, with NONE as the zero default.
 */
using Jalvorix.Smartsuit.Studio;
using UnityEngine;

namespace Studio2.Scripts.InfoContent
{
    public enum OnboardingSection
    {
        NONE,
        DETAILS_TRANSFORM,
        DETAILS_ACTOR_FILTERS,
        DETAILS_RETARGETING_OPTIONS,
        DETAILS_DEVICE_DIAGNOSTICS,
        DETAILS_COIL_PRO_OPTIONS
    }
}
