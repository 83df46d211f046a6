/*
 * Shows a general paywall modal whose title and description depend on which feature the user was
 * blocked from. SetPaywallTypeAndOpen stores the feature type and the selected team's plan name,
 * then opens the panel. TitleText and DescriptionText are rebuilt on every read from those two
 * values, so the plan name shown is the one captured when the modal was opened.
 */
using Entities.Extensions;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.DependencyInjection;
using StudioRuntimes.Managers;
using static GraphQL.Client.Abstractions.Utilities.StringExtensions;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows
{
    public class GenericPaywallFloatingPanel : PaywallModalBase
    {
        public override FloatingPanelIdentity Identity { get; } = FloatingPanelIdentity.COMMERCIAL_FLOWS_GENERIC_MODAL;

        private GenericPaywallTypes _type;
        private string _currentPlanName;

        /// <summary>
        /// Filled by the StudioInject mechanism; it must be in place before SetPaywallTypeAndOpen,
        /// which reads the team entitlements through it.
        /// </summary>
        [StudioInject(StudioInjectionKey.ICommercialManager)]
        private readonly ICommercialManager _commercialManager;

        protected override void SetPaywallModalType()
        {
            paywallModalType = PaywallModalType.GENERIC_SUBSCRIPTION_PLAN;
        }

        protected override void SetLearnMoreLink()
        {
            learnMoreLink = DEFAULT_LEARN_MORE_LINK;
        }

        public void SetPaywallTypeAndOpen(GenericPaywallTypes type, string source)
        {
            _type = type;
            // Captured once per opening, so a plan change while the modal is open does not alter
            // its text.
            _currentPlanName = _commercialManager.GetSelectedTeamEntitlementsOrDefault().PlanType.GetDescription();

            OpenFromSource(source);
        }

        #region Title, subtitle and description

        public string TitleText => GetTitleText();

        public string DescriptionText => GetDescriptionText();

        #endregion

        public string GetTitleText()
        {
            switch (_type)
            {
                case GenericPaywallTypes.LIVESTREAMING:
                case GenericPaywallTypes.EXPORT_FILE_FORMATS:
                case GenericPaywallTypes.EXPORT_SKELETON_OVERRIDES:
                case GenericPaywallTypes.EXPORT_ADVANCED_OPTIONS:
                case GenericPaywallTypes.IMPORT_CHARACTER:
                case GenericPaywallTypes.ADVANCED_COMMAND_API:
                case GenericPaywallTypes.UDP_TRIGGER_MESSAGE:
                    // Feature types that are simply locked share one title built from the type's
                    // description. ACTOR_PRESETS is a quota, so it gets a limit-reached title
                    // instead.
                    return "You don't have access to " + _type.GetDescription() + "";
                case GenericPaywallTypes.ACTOR_PRESETS:
                    return "Limit reached for " + _type.GetDescription() + "";

                // GENERIC and any type not listed above fall through to the generic upgrade title.
                default:
                    return "Upgrade to access more features";
            }
        }

        private string GetDescriptionText()
        {
            switch (_type)
            {
                case GenericPaywallTypes.GENERIC:
                    return "If you want to access the full power of Jalvorix Studio, you will need to upgrade your " + _currentPlanName + ".";

                case GenericPaywallTypes.EXPORT_FILE_FORMATS:
                case GenericPaywallTypes.EXPORT_SKELETON_OVERRIDES:
                case GenericPaywallTypes.EXPORT_ADVANCED_OPTIONS:
                case GenericPaywallTypes.ADVANCED_COMMAND_API:
                    // These types read as plural and take "are", while the next group takes "is".
                    // ToUpperFirst only capitalises the first character of the description, so a
                    // description "foo bar" becomes "Foo bar are not available on the ...".
                    return _type.GetDescription().ToUpperFirst() + " are not available on the " + _currentPlanName + ".";

                case GenericPaywallTypes.LIVESTREAMING:
                case GenericPaywallTypes.IMPORT_CHARACTER:
                case GenericPaywallTypes.UDP_TRIGGER_MESSAGE:
                    return _type.GetDescription().ToUpperFirst() + " is not available on the " + _currentPlanName + ".";

                case GenericPaywallTypes.ACTOR_PRESETS:
                    return "You have reached the maximum amount of " + _type.GetDescription() + " on the " + _currentPlanName + ".";

                default:
                    // Any type without its own case, such as a newly added one, gets this
                    // plan-based fallback sentence.
                    return "This feature is not available on the " + _currentPlanName + ".";
            }
        }
    }
}
