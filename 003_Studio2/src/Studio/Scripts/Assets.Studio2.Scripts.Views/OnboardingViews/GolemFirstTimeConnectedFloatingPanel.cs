/*
 * Onboarding popup panel that adds nothing to its base except fixing its identity to the
 * first-time-connected value.
 */
using Jalvorix.Smartsuit.Studio;
using JalvorixVideo.UnityBased;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.OnboardingViews
{
    public class GolemFirstTimeConnectedFloatingPanel : PopupFloatingPanelSerializedProperty
    {
        public override FloatingPanelIdentity Identity { get; } = FloatingPanelIdentity.ONBOARDING_GOLEM_FIRST_TIME_CONNECTED;
    }
}
